// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
using System;
using System.Collections.Generic;

namespace Cola
{
    /// <summary>An axis-aligned box given by its edges. An "empty" box has x1,y1 = +inf and x2,y2 = -inf.</summary>
    public class Rectangle
    {
        public double _x1, _x2, _y1, _y2;

        public Rectangle(double x1, double x2, double y1, double y2)
        {
            _x1 = x1;
            _x2 = x2;
            _y1 = y1;
            _y2 = y2;
        }

        public double cx() => (_x1 + _x2) / 2;
        public double cy() => (_y1 + _y2) / 2;
        public double width() => _x2 - _x1;
        public double height() => _y2 - _y1;

        internal bool IsEmpty => !(_x1 <= _x2) || !(_y1 <= _y2);

        internal static Rectangle Empty() =>
            new Rectangle(double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity);

        /// <summary>The smallest box holding all given boxes (nulls skipped); empty for no boxes.</summary>
        public static Rectangle Union(IEnumerable<Rectangle> rectangles)
        {
            var result = Empty();
            foreach (var r in rectangles)
            {
                if (r == null)
                    continue;
                result._x1 = Math.Min(result._x1, r._x1);
                result._x2 = Math.Max(result._x2, r._x2);
                result._y1 = Math.Min(result._y1, r._y1);
                result._y2 = Math.Max(result._y2, r._y2);
            }
            return result;
        }
    }
}
