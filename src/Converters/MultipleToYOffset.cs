using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuadaRo.Presentation.CustomControls.Converters
{
    /// <summary>
    /// Gives the Y offset of a top-aligned smaller TextBlock (values[1]) beside the magnified one
    /// (values[0]) for the placement in values[2]. Line heights come from FontSize and the font's
    /// LineSpacing rather than ActualHeight, since the binding is first evaluated before layout.
    /// </summary>
    public class MultipleToYOffset : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var magnified = (TextBlock)values[0];
            var smaller = (TextBlock)values[1];
            var difference = LineHeight(magnified) - LineHeight(smaller);

            switch ((VariableHeightNumberView.SmallerDigitY)values[2])
            {
                case VariableHeightNumberView.SmallerDigitY.Top:
                    return 0.0;
                case VariableHeightNumberView.SmallerDigitY.Center:
                    return difference / 2;
                case VariableHeightNumberView.SmallerDigitY.Bottom:
                    return difference;
                default:
                    // Unmodified after the template was applied: the offset stays as it was.
                    return Binding.DoNothing;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static double LineHeight(TextBlock textBlock)
        {
            return textBlock.FontSize * textBlock.FontFamily.LineSpacing;
        }
    }
}
