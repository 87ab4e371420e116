using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// An axis-aligned rectangle given by its edges (not WPF's x, y, width, height).
    /// Undefined has NaN edges; the operations below pass it through unchanged.
    /// </summary>
    public readonly record struct Rect2D(double Left, double Top, double Right, double Bottom)
    {
        public static readonly Rect2D Undefined = new Rect2D(double.NaN, double.NaN, double.NaN, double.NaN);

        public Rect2D(Point2D topLeft, Size2D size)
            : this(topLeft.X, topLeft.Y, topLeft.X + size.Width, topLeft.Y + size.Height)
        {
        }

        /// <summary>
        /// The rect spanned by two opposite corners, in any order.
        /// </summary>
        public Rect2D(Point2D corner1, Point2D corner2)
            : this(Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y), Math.Max(corner1.X, corner2.X), Math.Max(corner1.Y, corner2.Y))
        {
        }

        public static Rect2D CreateFromCenterAndSize(Point2D center, Size2D size)
            => new Rect2D(center.X - size.Width / 2, center.Y - size.Height / 2, center.X + size.Width / 2, center.Y + size.Height / 2);

        public double Width => Right - Left;
        public double Height => Bottom - Top;
        public Size2D Size => new Size2D(Width, Height);
        public Point2D TopLeft => new Point2D(Left, Top);
        public Point2D BottomRight => new Point2D(Right, Bottom);
        public Point2D Center => new Point2D((Left + Right) / 2, (Top + Bottom) / 2);

        public bool IsDefined() => !double.IsNaN(Left) && !double.IsNaN(Top) && !double.IsNaN(Right) && !double.IsNaN(Bottom);
        public bool IsUndefined() => !IsDefined();

        /// <summary>
        /// The smallest rect that holds both; an undefined side gives the other one.
        /// </summary>
        public Rect2D Union(Rect2D other)
        {
            if (IsUndefined())
                return other;
            if (other.IsUndefined())
                return this;

            return new Rect2D(Math.Min(Left, other.Left), Math.Min(Top, other.Top), Math.Max(Right, other.Right), Math.Max(Bottom, other.Bottom));
        }

        public Rect2D WithMargin(Margin margin)
            => new Rect2D(Left - margin.Left, Top - margin.Top, Right + margin.Right, Bottom + margin.Bottom);

        public Rect2D WithoutMargin(Margin margin)
            => new Rect2D(Left + margin.Left, Top + margin.Top, Right - margin.Right, Bottom - margin.Bottom);

        /// <summary>
        /// Keeps the top-left corner and grows each dimension to at least the given size.
        /// </summary>
        public Rect2D WithMinSize(Size2D minSize) => new Rect2D(TopLeft, Size.AtLeast(minSize));

        public bool IsEqualWithTolerance(Rect2D other)
            => Left.IsEqualWithTolerance(other.Left) && Top.IsEqualWithTolerance(other.Top)
               && Right.IsEqualWithTolerance(other.Right) && Bottom.IsEqualWithTolerance(other.Bottom);

        public override string ToString() => $"[{TopLeft}]-[{BottomRight}]";
    }

    public static class RectExtensions
    {
        /// <summary>
        /// Undefined for no rects.
        /// </summary>
        public static Rect2D Union(this IEnumerable<Rect2D> rects) => rects.Aggregate(Rect2D.Undefined, (union, rect) => union.Union(rect));
    }
}
