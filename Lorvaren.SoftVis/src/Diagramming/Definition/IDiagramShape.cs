using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// A UI element on the graph diagram that has a node or a connector as it's logical counterpart.
    /// </summary>
    public interface IDiagramShape
    {
        /// <summary>
        /// Absolute means in diagram coordinates, not relative to a parent node.
        /// </summary>
        Rect2D AbsoluteRect { get; }
        string Stereotype { get; }
        string Tooltip { get; }
    }
}
