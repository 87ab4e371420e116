using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The rectangle a layout calculated for a node, with the position concurrency token the
    /// layout knew; the position is applied only if the node's token still matches.
    /// </summary>
    public record NodeLayoutInfo(DiagramNodeId DiagramNodeId, Rect2D NewRect, int PositionConcurrencyToken);
}
