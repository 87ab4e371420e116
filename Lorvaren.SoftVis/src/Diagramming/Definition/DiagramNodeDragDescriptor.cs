using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The new center of a dragged node.
    /// </summary>
    public sealed record DiagramNodeDragDescriptor(DiagramNodeId DiagramNodeId, Point2D NewCenter);
}
