using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.UI.Wpf.ContextMenus
{
    /// <summary>
    /// The node menu: remove the node from the diagram.
    /// </summary>
    public sealed class DiagramNodeContextMenuProvider : IContextMenuProvider
    {
        public IContextMenu GetContextMenu(IDiagramNodeUi diagramNodeUi)
        {
            return new ContextMenuViewModel(new[]
            {
                new ContextMenuItemViewModel("Remove from diagram", new DelegateCommand(diagramNodeUi.Remove))
            });
        }
    }
}
