using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    public static class DiagramStateExtensions
    {
        /// <summary>
        /// No value for root nodes and unknown nodes.
        /// </summary>
        public static Maybe<IDiagramNode> TryGetParentNode(this IDiagramState diagramState, DiagramNodeId nodeId)
            => diagramState.TryGetParentNodeId(nodeId).Match(diagramState.TryGetNode, () => Maybe<IDiagramNode>.Nothing);
    }
}
