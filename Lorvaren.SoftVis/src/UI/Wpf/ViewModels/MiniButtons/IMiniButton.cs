using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A small button drawn over a diagram shape.
    /// </summary>
    public interface IMiniButton
    {
        /// <summary>
        /// Where the button is, relative to the top left of its shape.
        /// </summary>
        Rect2D ActualRect { get; }
    }
}
