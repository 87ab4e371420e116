using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    public static class GroupNodeHelper
    {
        /// <summary>
        /// The margin between a group node's edges and its children area: the header takes the
        /// top, the border the other three sides.
        /// </summary>
        public static Margin GetGroupNodeMargin(Margin childrenAreaBorder, double headerHeight)
            => new Margin(childrenAreaBorder.Left, headerHeight, childrenAreaBorder.Right, childrenAreaBorder.Bottom);
    }
}
