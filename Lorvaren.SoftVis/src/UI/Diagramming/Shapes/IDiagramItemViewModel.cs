using System.Windows;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// A named graphical element in a diagram. It can be a node or a connector.
    /// </summary>
    public interface IDiagramItemViewModel : IDiagramShapeViewModel
    {
        /// <summary>
        /// The rectangle where the item is positioned.
        /// </summary>
        Rect2D Rect { get; }

        /// <summary>
        /// A resource key naming the fill brush, not the brush object itself.
        /// </summary>
        string FillBrushKey { get; }

        /// <summary>
        /// False if the item can be moved by the layout engine, true if position is fixed.
        /// </summary>
        bool IsPinned { get; }

        /// <summary>
        /// True if the changes in the item layout should be animated instead of changing them instantly.
        /// </summary>
        bool Animate { get; }

        /// <summary>
        /// The duration of the change animation.
        /// </summary>
        Duration AnimationDuration { get; }
    }
}
