/*
 * Picks one of three texts by the sign of a bound number: 5 gives PositiveText, -2 gives
 * NegativeText and 0 gives ZeroText. The texts come from the properties or from a converter
 * parameter that overwrites them.
 */
using System;
using System.Windows.Data;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class NumberToTextConverter : IValueConverter
    {
        public string PositiveText { get; set; }

        public string NegativeText { get; set; }

        public string ZeroText { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A null value, or text that does not parse, leaves number at 0, so it
            // shows ZeroText.
            decimal number;
            decimal.TryParse(value?.ToString(), out number);


            // A parameter such as "Won|Lost|Tied" splits into three parts that replace
            // PositiveText, NegativeText and ZeroText in that order, and with fewer parts only the
            // leading properties change. The values are stored on this instance, so they carry
            // over into later calls that pass no parameter.
            var format = parameter as string;

            if (format != null)
            {
                var parts = format.Split('|');

                if (parts?.Length > 0)
                    this.PositiveText = parts[0] ?? "";
                if(parts?.Length > 1)
                this.NegativeText = parts[1] ?? "";
                if(parts?.Length > 2)
                this.ZeroText = parts[2] ?? "";
            }

            if (number == 0)
            {
                return this.ZeroText;
            }
            else if (number > 0)
            {
                return this.PositiveText;
            }
            return this.NegativeText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Media.Brushes.Blue;
        }
    }
}
