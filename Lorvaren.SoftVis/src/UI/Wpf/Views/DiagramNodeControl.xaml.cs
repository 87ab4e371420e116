/*
 * Every handler reads the view model from DataContext at the moment of the event, so the control
 * follows a replaced data context and does nothing while that context is not a
 * DiagramNodeViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.Views
{
    /// <summary>
    /// A diagram node. It reports its measured sizes and its context menu's opening and closing to its view model.
    /// </summary>
    public partial class DiagramNodeControl : UserControl
    {
        public DiagramNodeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is not a DiagramNodeViewModel; the handlers then skip their
        /// command.
        /// </summary>
        private DiagramNodeViewModel ViewModel => DataContext as DiagramNodeViewModel;

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e) => ViewModel?.ContextMenuOpeningCommand.Execute(e);

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e) => ViewModel?.ContextMenuClosingCommand.Execute(e);

        private void OnHeaderSizeChanged(object sender, SizeChangedEventArgs e) => ViewModel?.PreferredHeaderSizeChangedCommand.Execute(e.NewSize);

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width and height go out as two separate commands, width first, even when only one of
            // them changed.
            ViewModel?.WidthChangedCommand.Execute(e.NewSize.Width);
            ViewModel?.HeightChangedCommand.Execute(e.NewSize.Height);
        }
    }
}
