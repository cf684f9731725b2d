using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuadaRo.Presentation.CustomControls.Converters
{
    /// <summary>
    /// Multiplies a font size (values[0]) by a magnification factor (values[1]). Until both are
    /// numbers the result is unset, so the target keeps its own font size.
    /// </summary>
    public class FontSizeToMagnifiedFontSize : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is double) || !(values[1] is double))
            {
                return DependencyProperty.UnsetValue;
            }
            return (double)values[0] * (double)values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
