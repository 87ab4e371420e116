using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a diagram label.
    /// </summary>
    public interface IDiagramLabelViewModel : IDiagramItemViewModel
    {
        /// <summary>
        /// The list of name-value pairs to display.
        /// </summary>
        IEnumerable<ILabelEntryViewModel> Entries { get; }

        #region Anchor Related
        /// <summary>
        /// The array of dashes and gaps that is used to draw the anchor link and the anchor line.
        /// </summary>
        DoubleCollection AnchorLineDashArray { get; }

        /// <summary>
        /// Specifies the start point of the anchor's link line in world coordinates.
        /// </summary>
        Point AnchorLinkStartPoint { get; }

        /// <summary>
        /// Specifies the end point of the anchor's link line in world coordinates.
        /// </summary>
        Point AnchorLinkEndPoint { get; }

        /// <summary>
        /// When true, the anchor line is visible.
        /// </summary>
        bool IsAnchorLinkVisible { get; }
        #endregion
    }
}
