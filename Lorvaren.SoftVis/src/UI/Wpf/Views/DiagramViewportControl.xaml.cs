using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.Views
{
    /// <summary>
    /// Shows the diagram's shapes through the viewport. The drag gestures of the shapes (a node's header, a resize
    /// grip) bubble up to here and go to the view models.
    /// </summary>
    public partial class DiagramViewportControl : UserControl
    {
        public DiagramViewportControl()
        {
            InitializeComponent();
        }

        private DiagramViewportViewModel ViewModel => DataContext as DiagramViewportViewModel;

        private void OnSizeChanged(object sender, SizeChangedEventArgs e) => ViewModel?.ViewportSizeChangedCommand.Execute(e.NewSize);

        private void OnThumbDragStarted(object sender, DragStartedEventArgs e) => OnDrag(e, DragEventType.Prepared, null);

        private void OnThumbDragDelta(object sender, DragDeltaEventArgs e) => OnDrag(e, DragEventType.Moving, new Vector2D(e.HorizontalChange, e.VerticalChange));

        private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
            => OnDrag(e, e.Canceled ? DragEventType.Cancelled : DragEventType.Finished, null);

        /// <summary>
        /// The thumb's data context tells what is dragged: a node or a resize grip.
        /// </summary>
        private void OnDrag(RoutedEventArgs e, DragEventType dragEventType, Vector2D? dragVector)
        {
            switch ((e.OriginalSource as FrameworkElement)?.DataContext)
            {
                case DiagramNodeViewModel diagramNodeViewModel:
                    ViewModel?.DragNode(diagramNodeViewModel, dragEventType, dragVector);
                    break;

                case ResizeGripViewModel resizeGripViewModel:
                    resizeGripViewModel.Drag(dragVector ?? new Vector2D(0, 0), dragEventType);
                    break;
            }
        }
    }
}
