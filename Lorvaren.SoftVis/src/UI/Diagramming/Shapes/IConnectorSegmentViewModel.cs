using System.Windows;
using System.Windows.Media;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a visible segment of a connector.
    /// </summary>
    public interface IConnectorSegmentViewModel : IDiagramShapeViewModel
    {
        /// <summary>
        /// The visual style of the arrow head at the end of the connector.
        /// </summary>
        ArrowHeadType ArrowHeadType { get; }

        /// <summary>
        /// The array of dashes and gaps that is used to draw dashed lines.
        /// </summary>
        DoubleCollection StrokeDashArray { get; }

        /// <summary>
        /// True if this is the last segment of the connector.
        /// </summary>
        bool IsLastSegment { get; }

        #region Coordinates
        /// <summary>
        /// The rectangle containing the connector segment geometry.
        /// </summary>
        Rect SegmentRect { get; }

        /// <summary>
        /// The start point of the connector segment relative to the segment rect.
        /// </summary>
        Point SegmentRectRelativeStartPoint { get; }

        /// <summary>
        /// The end point of the connector segment relative to the segment rect.
        /// </summary>
        Point SegmentRectRelativeEndPoint { get; }

        /// <summary>
        /// Location of the center of the connector segment relative to the segment rect.
        /// </summary>
        Point SegmentRectRelativeCenterPoint { get; }
        #endregion
    }
}
