using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.UI.Wpf.Commands
{
    /// <summary>
    /// Unpins every node of the diagram, so the automatic layout moves them again.
    /// </summary>
    public sealed class UnpinAllNodesUiCommand : DelegateCommand
    {
        public UnpinAllNodesUiCommand(IDiagramEntity diagramEntity)
            : base(() => diagramEntity.UpdateNodesPinState(diagramEntity.CurrentState.NodeIds.ToList(), isPinned: false))
        {
        }
    }
}
