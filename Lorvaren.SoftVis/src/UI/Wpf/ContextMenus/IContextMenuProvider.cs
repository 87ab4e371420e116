using Lorvaren.SoftVis.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ContextMenus
{
    /// <summary>
    /// Creates the context menu of a diagram node; it is asked when the menu is first opened.
    /// </summary>
    public interface IContextMenuProvider
    {
        IContextMenu GetContextMenu(IDiagramNodeUi diagramNodeUi);
    }
}
