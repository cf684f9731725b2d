using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuadaRo.Presentation.CustomControls.Converters
{
    /// <summary>
    /// A null or empty string collapses the element; any other string makes it visible.
    /// </summary>
    public class StringContentToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
