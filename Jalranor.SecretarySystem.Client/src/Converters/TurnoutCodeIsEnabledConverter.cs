/*
 * Decides whether a turnout-code control is enabled from two bound values, a turnout code and an
 * integer.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class TurnoutCodeIsEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only NotSung together with a second value above zero disables the control. A value
            // of another type, a null, or fewer than two values throws inside the try and ends at
            // true.
            try
            {
                if ((TurnoutCodeIds)value[0] == TurnoutCodeIds.NotSung && (int)value[1] > 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                var s = e.Message;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
