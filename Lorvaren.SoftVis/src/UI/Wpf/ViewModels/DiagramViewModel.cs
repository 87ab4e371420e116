using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A diagram on the screen: its viewport and a popup for short messages.
    /// </summary>
    public class DiagramViewModel : ViewModelBase
    {
        public DiagramViewModel(IDiagramViewportUi diagramViewportUi, AutoHidePopupTextViewModel autoHidePopupTextViewModel)
        {
            DiagramViewportViewModel = diagramViewportUi;
            PopupTextViewModel = autoHidePopupTextViewModel;
        }

        public IDiagramViewportUi DiagramViewportViewModel { get; }
        public AutoHidePopupTextViewModel PopupTextViewModel { get; }

        public virtual void Clear()
        {
            DiagramViewportViewModel.Clear();
        }
    }
}
