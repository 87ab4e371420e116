using System;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// A point in diagram space. Undefined is (NaN, NaN); the default value is the origin.
    /// </summary>
    public readonly record struct Point2D(double X, double Y)
    {
        public static readonly Point2D Undefined = new Point2D(double.NaN, double.NaN);

        public bool IsDefined => !double.IsNaN(X) && !double.IsNaN(Y);
        public bool IsUndefined => !IsDefined;

        public Vector2D ToVector2D() => new Vector2D(X, Y);

        public Point2D MakeRelativeTo(Point2D origin) => new Point2D(X - origin.X, Y - origin.Y);

        public static Vector2D operator -(Point2D point1, Point2D point2) => new Vector2D(point1.X - point2.X, point1.Y - point2.Y);
        public static Point2D operator +(Point2D point, Vector2D vector) => new Point2D(point.X + vector.Dx, point.Y + vector.Dy);
        public static Point2D operator +(Point2D point, Size2D size) => new Point2D(point.X + size.Width, point.Y + size.Height);

        public static implicit operator Point2D((double X, double Y) tuple) => new Point2D(tuple.X, tuple.Y);

        /// <summary>
        /// The text form is "x,y" in the invariant culture, read back by Parse.
        /// </summary>
        public override string ToString() => GeometryText.Format(X, Y);

        public static Point2D Parse(string text)
        {
            var (x, y) = GeometryText.Parse(text);
            return new Point2D(x, y);
        }
    }
}
