/*
 * Renders a score cell from positional multi-binding values: value, precision, show-turnout,
 * allow-turnout, disable-controls-display-turnout, turnout code, CR-useful, ride code,
 * reride-useful and reride-allowed. Missing trailing positions, nulls and UnsetValue fall back to
 * zero, false or null. The checks run in a fixed priority: turnout display, then reride, then a
 * missing value, then the CR filter, and only after those the formatted number. If anything
 * throws, the cell is an empty string, and ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class DecimalPrecisionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A bound value must be a boxed decimal; any other type throws and the cell ends
                // up empty.
                var valueAsDecimal = values != null && values.Length >= 1 && values[0] != null && values[0] != DependencyProperty.UnsetValue
                    ? (decimal)values[0]
                    : decimal.Zero;
                // With no second value the precision is 0, which formats the number as a whole
                // number.
                var decimalPrecision = values != null && values.Length >= 2
                    ? values[1] == DependencyProperty.UnsetValue ? 0 : (int)values[1]
                    : 0;
                var showTurnout = values.Length >= 3 && values[2] != null && values[2] != DependencyProperty.UnsetValue ? (bool)values[2] : false;
                var allowTurnout = values.Length >= 4 && values[3] != null && values[3] != DependencyProperty.UnsetValue ? (bool)values[3] : false;
                var disableControlsDisplayTurnout = values.Length >= 5 && values[4] != null && values[4] != DependencyProperty.UnsetValue ? (bool)values[4] : false;
                var turnoutCode = values.Length >= 6 && values[5] != null && values[5] != DependencyProperty.UnsetValue ? (Jalranor.SecretarySystem.Data.Local.Entity.TurnoutCode)values[5] : null;
                var isCRUsefull = values.Length >= 7 && values[6] != null && values[6] != DependencyProperty.UnsetValue ? (bool)values[6] : false;
                var ridecode = values.Length >= 8 && values[7] != null && values[7] != DependencyProperty.UnsetValue ? (Jalranor.SecretarySystem.Data.Local.Entity.RideCode)values[7] : null;
                var isRerideUseful = values.Length >= 9 && values[8] != null && values[8] != DependencyProperty.UnsetValue ? (bool)values[8] : false;
                // Reride counts as allowed either through the bound flag or when the ride code is
                // the rolling-stock reride code.
                var isRerideAllowed = (values.Length >= 10 && values[9] != null && values[9] != DependencyProperty.UnsetValue ? (bool)values[9] : false) ||
                                      (ridecode != null && ridecode.RideCodeId == RideCodeIds.RollingStockReride);

                //If disabled controls are to display turnout code
                if (disableControlsDisplayTurnout && (showTurnout || allowTurnout))
                {
                    // Turnout that is shown but not allowed gives a blank cell. Otherwise the cell
                    // shows the turnout code's text, or "Turnout" when no code is bound.
                    if (showTurnout && !allowTurnout)
                    {
                        return string.Empty;
                    }
                    else if (turnoutCode != null)
                    {
                        return turnoutCode.Code;
                    }

                    return "Turnout";
                }
                else if (isRerideUseful && isRerideAllowed)
                {
                    return "Reride";
                }
                else if (values[0] == null || values[0] == DependencyProperty.UnsetValue)
                {
                    return string.Empty;
                }
                else if (isCRUsefull)
                {
                    if (ridecode == null || ridecode.RideCodeId != RideCodeIds.CR)
                    {
                        return string.Empty;
                    }
                }

                // Precision 2 builds the format "0.00", so 3.456 shows as "3.46". Precision 0 or
                // below casts to int, which truncates, so 3.9 shows as "3".
                return decimalPrecision <= 0
                    ? ((int)valueAsDecimal).ToString()
                    : valueAsDecimal.ToString("0." + "".PadRight(decimalPrecision, '0'));
            }
            catch (Exception ex)
            {
                var exceptionMessage = ex.Message;
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
