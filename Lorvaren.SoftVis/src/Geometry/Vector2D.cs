using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// A displacement in diagram space. Undefined is (NaN, NaN).
    /// </summary>
    public readonly record struct Vector2D(double Dx, double Dy)
    {
        public static readonly Vector2D Undefined = new Vector2D(double.NaN, double.NaN);

        public bool IsUndefined => double.IsNaN(Dx) || double.IsNaN(Dy);

        /// <summary>
        /// The unit vector of the same direction.
        /// </summary>
        public Vector2D Normal()
        {
            var length = Math.Sqrt(Dx * Dx + Dy * Dy);
            return new Vector2D(Dx / length, Dy / length);
        }

        public static Vector2D operator *(Vector2D vector, double factor) => new Vector2D(vector.Dx * factor, vector.Dy * factor);

        public override string ToString() => GeometryText.Format(Dx, Dy);

        public static Vector2D Parse(string text)
        {
            var (dx, dy) = GeometryText.Parse(text);
            return new Vector2D(dx, dy);
        }
    }

    public static class VectorExtensions
    {
        /// <summary>
        /// The segments between consecutive points: n points give n - 1 vectors.
        /// </summary>
        public static IEnumerable<Vector2D> ToVectors(this IEnumerable<Point2D> points)
            => points.Zip(points.Skip(1), (from, to) => to - from);
    }
}
