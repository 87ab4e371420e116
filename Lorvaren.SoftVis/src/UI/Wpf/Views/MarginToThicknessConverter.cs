/*
 * Shows a view model's Margin as a WPF Thickness for layout bindings, in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.Views
{
    /// <summary>
    /// Shows a view model's <see cref="Margin"/> as a WPF Thickness.
    /// </summary>
    public sealed class MarginToThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Holds no state, so one shared instance can serve every binding.
        /// </summary>
        public static readonly MarginToThicknessConverter Instance = new MarginToThicknessConverter();

        /// <summary>
        /// Any value that is not a Margin, null included, becomes a zero Thickness instead of
        /// failing the binding.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Margin margin ? margin.ToWpf() : new Thickness();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
