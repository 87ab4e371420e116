using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// The points of a connector's path, from source to target. The default value is undefined (no route at all).
    /// </summary>
    public readonly struct Route : IEnumerable<Point2D>
    {
        private readonly IReadOnlyList<Point2D> _points;

        public Route(IEnumerable<Point2D> points)
        {
            _points = points.ToArray();
        }

        public bool IsDefined => _points != null;

        /// <summary>
        /// The number of points.
        /// </summary>
        public int Length => _points?.Count ?? 0;

        public IEnumerator<Point2D> GetEnumerator() => (_points ?? Enumerable.Empty<Point2D>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
