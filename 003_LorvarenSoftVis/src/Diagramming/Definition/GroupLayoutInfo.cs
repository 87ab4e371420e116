using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The layout of a group node: its rectangle, which gives also its size, and the absolute
    /// rectangle of its children area. The size is guarded by its own token.
    /// </summary>
    public sealed record GroupLayoutInfo(
            DiagramNodeId DiagramNodeId,
            Rect2D NewRect,
            int PositionConcurrencyToken,
            int SizeConcurrencyToken,
            Rect2D ChildrenAreaRect)
        : NodeLayoutInfo(DiagramNodeId, NewRect, PositionConcurrencyToken);
}
