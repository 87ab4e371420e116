using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The new absolute rect of a group node and of its children area; the size is computed from the node size
    /// with the given size concurrency token.
    /// </summary>
    public sealed record GroupLayoutInfo(
        DiagramNodeId DiagramNodeId,
        Rect2D NewRect,
        int PositionConcurrencyToken,
        int SizeConcurrencyToken,
        Rect2D ChildrenAreaRect) : NodeLayoutInfo(DiagramNodeId, NewRect, PositionConcurrencyToken);
}
