/*
 * Accepts drags from Solution Explorer. During drag-over the cursor shows a copy only when the
 * view model is enabled and the data yields at least one solution item. A drop sends those items
 * to the view model's command, with the drop point converted to diagram coordinates.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DragAndDrop;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.Views
{
    /// <summary>
    /// The content of the diagram tool window. Items dropped on it from Solution Explorer go to the view model with
    /// the drop point in diagram coordinates.
    /// </summary>
    public partial class DiagramToolControl : UserControl
    {
        public DiagramToolControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not a DiagramToolViewModel; the handlers then treat the
        /// window as disabled.
        /// </summary>
        private DiagramToolViewModel ViewModel => DataContext as DiagramToolViewModel;

        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = ViewModel?.IsEnabled == true && SolutionExplorerDropParser.Parse(e.Data).Any()
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var viewModel = ViewModel;
            var solutionItems = SolutionExplorerDropParser.Parse(e.Data);
            // The drag-over conditions are checked again at drop time; a rejected drop returns
            // without marking the event handled.
            if (viewModel?.IsEnabled != true || solutionItems.Count == 0)
                return;

            // The position relative to DiagramViewport is in screen space; the view model projects
            // it into the diagram's world space.
            var dropPoint = viewModel.ProjectFromScreenSpaceToWorldSpace(e.GetPosition(DiagramViewport).FromWpf());
            viewModel.SolutionItemsDroppedCommand.Execute((solutionItems, dropPoint));
            e.Handled = true;
        }
    }
}
