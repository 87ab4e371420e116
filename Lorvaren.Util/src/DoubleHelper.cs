using System;

namespace Lorvaren.Util
{
    public static class DoubleHelper
    {
        public const double Tolerance = 1e-6;

        public static bool IsEqualWithTolerance(this double a, double b) => Math.Abs(a - b) < Tolerance;
    }

    public static class MathHelper
    {
        public static double CalculateHypotenuse(double a, double b) => Math.Sqrt(a * a + b * b);
    }
}
