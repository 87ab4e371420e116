using System;
using System.Globalization;

namespace Lorvaren.SoftVis.Geometry
{
    /// <summary>
    /// The text form of the two-number geometry values: "a,b" in the invariant culture, exact on the way back.
    /// </summary>
    internal static class GeometryText
    {
        public static string Format(double a, double b)
            => a.ToString("R", CultureInfo.InvariantCulture) + "," + b.ToString("R", CultureInfo.InvariantCulture);

        public static (double, double) Parse(string text)
        {
            var parts = text.Split(',');
            if (parts.Length != 2)
                throw new FormatException($"Two comma-separated numbers expected: '{text}'");

            return (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
