/*
 * Converts geometry values to and from their WPF counterparts field by field. Points convert both
 * ways, sizes only from WPF, and margins only to a WPF Thickness.
 */
using System.Windows;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// Conversions between the geometry types and their WPF twins.
    /// </summary>
    public static class WpfGeometryExtensions
    {
        public static Point ToWpf(this Point2D point) => new Point(point.X, point.Y);

        public static Point2D FromWpf(this Point point) => new Point2D(point.X, point.Y);

        public static Size2D FromWpf(this Size size) => new Size2D(size.Width, size.Height);

        public static Thickness ToWpf(this Margin margin) => new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom);
    }
}
