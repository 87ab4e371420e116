using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lorvaren.Util.UI.Wpf
{
    public static class PointExtensions
    {
        public static bool IsEqualWithTolerance(this Point point, Point otherPoint)
            => point.X.IsEqualWithTolerance(otherPoint.X) && point.Y.IsEqualWithTolerance(otherPoint.Y);

        /// <summary>
        /// The segments between consecutive points: n points give n - 1 vectors.
        /// </summary>
        public static IEnumerable<Vector> ToVectors(this IEnumerable<Point> points)
            => points.Zip(points.Skip(1), (from, to) => to - from);

        /// <summary>
        /// The unit vector of the same direction.
        /// </summary>
        public static Vector Normal(this Vector vector) => vector / vector.Length;
    }
}
