/*
 * Holds a width and height, with NaN marking an undefined size. It supplies per-dimension max and
 * min, margin arithmetic, tolerant comparison, and a text form that Parse reads back.
 */
using System;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// A width and height. Undefined is (NaN, NaN); the default value is Zero.
    /// </summary>
    public readonly record struct Size2D(double Width, double Height)
    {
        public static readonly Size2D Zero = new Size2D(0, 0);
        public static readonly Size2D Undefined = new Size2D(double.NaN, double.NaN);

        public bool IsDefined => !double.IsNaN(Width) && !double.IsNaN(Height);
        public bool IsUndefined => !IsDefined;

        /// <summary>
        /// Max and Min work on each dimension separately.
        /// </summary>
        public static Size2D Max(Size2D size1, Size2D size2) => new Size2D(Math.Max(size1.Width, size2.Width), Math.Max(size1.Height, size2.Height));
        public static Size2D Min(Size2D size1, Size2D size2) => new Size2D(Math.Min(size1.Width, size2.Width), Math.Min(size1.Height, size2.Height));

        /// <summary>
        /// Example: (10,50).AtLeast((30,20)) gives (30,50). A NaN dimension stays NaN, because
        /// Math.Max returns NaN.
        /// </summary>
        public Size2D AtLeast(Size2D minSize) => Max(this, minSize);

        public Size2D WithMargin(Margin margin) => new Size2D(Width + margin.Left + margin.Right, Height + margin.Top + margin.Bottom);
        /// <summary>
        /// When the margins exceed the size, the result has negative dimensions; nothing clamps
        /// them.
        /// </summary>
        public Size2D WithoutMargin(Margin margin) => new Size2D(Width - margin.Left - margin.Right, Height - margin.Top - margin.Bottom);

        public bool IsEqualWithTolerance(Size2D other) => Width.IsEqualWithTolerance(other.Width) && Height.IsEqualWithTolerance(other.Height);

        public static implicit operator Size2D((double Width, double Height) tuple) => new Size2D(tuple.Width, tuple.Height);

        /// <summary>
        /// The text form is "w,h" via GeometryText. Parse throws FormatException unless the text
        /// has exactly two comma-separated parts.
        /// </summary>
        public override string ToString() => GeometryText.Format(Width, Height);

        public static Size2D Parse(string text)
        {
            var (width, height) = GeometryText.Parse(text);
            return new Size2D(width, height);
        }
    }
}
