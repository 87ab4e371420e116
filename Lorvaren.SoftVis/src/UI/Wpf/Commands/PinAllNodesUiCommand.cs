using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.UI.Wpf.Commands
{
    /// <summary>
    /// Pins every node of the diagram, so the automatic layout leaves them where they are.
    /// </summary>
    public sealed class PinAllNodesUiCommand : DelegateCommand
    {
        public PinAllNodesUiCommand(IDiagramEntity diagramEntity)
            : base(() => diagramEntity.UpdateNodesPinState(diagramEntity.CurrentState.NodeIds.ToList(), isPinned: true))
        {
        }
    }
}
