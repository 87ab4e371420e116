using System;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// A connector under a hierarchy or downward-pointing constraint pulls its nodes to the vertical distance of the constraint
    /// (hierarchyLinkDistance between the edges); any other connector keeps linkDistance between the nodes' enclosing circles.
    /// </summary>
    public sealed class LayoutDriverConnectorParameterProvider : ILayoutDriverConnectorParameterProvider
    {
        private readonly double _linkDistance;
        private readonly double _hierarchyLinkDistance;

        public LayoutDriverConnectorParameterProvider(double linkDistance, double hierarchyLinkDistance)
        {
            _linkDistance = linkDistance;
            _hierarchyLinkDistance = hierarchyLinkDistance;
        }

        public double GetLinkLength(ConstraintType constraintType, Size2D sourceSize, Size2D targetSize)
        {
            return constraintType == ConstraintType.None
                ? GetRadius(sourceSize) + GetRadius(targetSize) + _linkDistance
                : sourceSize.Height / 2 + _hierarchyLinkDistance + targetSize.Height / 2;
        }

        private static double GetRadius(Size2D size) => Math.Max(size.Width, size.Height) / 2;
    }
}
