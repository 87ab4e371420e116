using Lorvaren.SoftVis.Graphs;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Checks if a diagram contains one or more paths that can be used when validating connectors.
    /// </summary>
    public interface IDiagramPathFinder
    {
        /// <summary>
        /// The stereotype limits which connectors count when searching for a path.
        /// </summary>
        bool ContainsPath(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype);
        bool IsConnectorRedundant(IDiagramConnector connector);
        /// <summary>
        /// Asks about a connector that is not yet in the diagram, between the given nodes.
        /// </summary>
        bool WouldConnectorBeRedundant(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype);
    }
}
