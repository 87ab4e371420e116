using System.Windows;

namespace Lorvaren.Util.UI.Wpf
{
    public static class PointExtensions
    {
        public static bool IsEqualWithTolerance(this Point point, Point otherPoint)
            => point.X.IsEqualWithTolerance(otherPoint.X) && point.Y.IsEqualWithTolerance(otherPoint.Y);
    }
}
