using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The calculated placement of a node: its absolute rectangle, header size and children area
    /// (top-left relative to the node, and size).
    /// </summary>
    public sealed record DiagramNodeArrangement(
        DiagramNodeId DiagramNodeId,
        Rect2D NewRect,
        Size2D NewHeaderSize,
        Vector2D NewChildrenAreaTopLeft,
        Size2D NewChildrenAreaSize);
}
