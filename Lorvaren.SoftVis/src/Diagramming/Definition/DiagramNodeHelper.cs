using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    public static class DiagramNodeHelper
    {
        /// <summary>
        /// The header spans the node's width above its children area.
        /// </summary>
        public static Size2D GetHeaderSize(Size2D nodeSize, Vector2D childrenAreaTopLeft)
            => new Size2D(nodeSize.Width, childrenAreaTopLeft.Dy);
    }
}
