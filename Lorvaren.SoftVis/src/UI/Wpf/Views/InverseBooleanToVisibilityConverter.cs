/*
 * Maps a bound boolean to a WPF Visibility, the reverse of the usual mapping; converting back is
 * not supported and throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lorvaren.SoftVis.UI.Wpf.Views
{
    /// <summary>
    /// True hides, false shows.
    /// </summary>
    public sealed class InverseBooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Holds no state, so one shared instance can serve every binding.
        /// </summary>
        public static readonly InverseBooleanToVisibilityConverter Instance = new InverseBooleanToVisibilityConverter();

        /// <summary>
        /// The pattern `is true` matches only a boxed true, so false, null and values of any other
        /// type all give Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
