using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a container node.
    /// </summary>
    public interface IContainerNodeViewModel : IDiagramItemViewModel
    {
        /// <summary>
        /// The name to display.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The tooltip text to show when hovering over the shape.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// The amount of horizontal gap from the right edge of the header region to the right edge of the full shape region.
        /// </summary>
        double HeaderRightGap { get; }

        /// <summary>
        /// The rectangle containing the header part of the node.
        /// </summary>
        Rect2D HeaderRect { get; }
    }
}
