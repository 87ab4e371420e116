using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// A diagram connector that has source and target nodes.
    /// </summary>
    public interface IDiagramConnector : IDiagramShape
    {
        /// <summary>
        /// Unique among connectors, as produced by the shape id generator.
        /// </summary>
        DiagramConnectorId Id { get; }
        DiagramNodeId SourceId { get; }
        DiagramNodeId TargetId { get; }
        /// <summary>
        /// Source and target refer to node ids that must exist in the same diagram state.
        /// </summary>
        Route Route { get; }
        object Payload { get; }
    }
}
