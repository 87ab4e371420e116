using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// Where a mini button's centre is on its shape: a point given as fractions of the shape's width and height
    /// (0,0 the top left, 1,1 the bottom right), moved by a fixed offset.
    /// </summary>
    public readonly record struct MiniButtonPlacement(double RelativeX, double RelativeY, Vector2D Offset)
    {
        public Point2D GetCenter(Size2D shapeSize) => new Point2D(shapeSize.Width * RelativeX, shapeSize.Height * RelativeY) + Offset;
    }
}
