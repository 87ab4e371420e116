using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The new absolute rect of a node, computed from the node position with the given concurrency token.
    /// </summary>
    public record NodeLayoutInfo(
        DiagramNodeId DiagramNodeId,
        Rect2D NewRect,
        int PositionConcurrencyToken);
}
