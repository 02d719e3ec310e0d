/*
 * Builds the label for a go from two bound values: values[0] is the go number and values[1] its
 * GoType. Final and Semi gos show those words instead of the number, and any other type shows the
 * number as text. Missing, null or DependencyProperty.UnsetValue inputs give an empty string,
 * which covers bindings that have not resolved yet.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class GoNumberConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Count() <= 0) return string.Empty;

            if (values[0] == null) return string.Empty;

            if (values[0] == DependencyProperty.UnsetValue) return string.Empty;

            // The second value is guarded the same way before the casts.
            if (values.Count() < 2 || values[1] == null || values[1] == DependencyProperty.UnsetValue) return string.Empty;
            // The casts assume values[0] boxes an int and values[1] a GoType; a value of another
            // type throws InvalidCastException.
            int goNumber = (int)values[0];
            var goType = (GoType)values[1];
            // For example, (3, Semi) gives "Semi", while 3 with a type other than Final or Semi
            // gives "3".
            if (goType == GoType.Final) return "Final";

            if (goType == GoType.Semi) return "Semi";

            return goNumber.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
