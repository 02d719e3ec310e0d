/*
 * Picks one of three settable brushes by the sign of a bound number, so positive, negative and
 * zero values can be coloured separately from XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class NumberToBrushConverter : IValueConverter
    {
        public Brush PositiveBrush { get; set; }
        public Brush NegativeBrush { get; set; }
        public Brush ZeroBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is parsed from its ToString text. A null or unparsable value leaves number
            // at 0, so "abc" gets ZeroBrush and "-2.5" gets NegativeBrush.
            decimal.TryParse(value?.ToString(), out decimal number);

            if (number == 0) return ZeroBrush;

            if (number > 0)
            {
                return PositiveBrush;
            }

            return NegativeBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Brushes.Blue;
        }
    }
}
