/*
 * Converts a Cola layout Rectangle to Rect2D by passing its _x1, _y1, _x2 and _y2 fields in order.
 */
using Cola;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    public static class RectangleExtensions
    {
        public static Rect2D ToRect2D(this Rectangle rectangle) => new Rect2D(rectangle._x1, rectangle._y1, rectangle._x2, rectangle._y2);
    }
}
