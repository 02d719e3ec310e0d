/*
 * Produces the result text for an event entry's ride from two positional values: the event entry
 * and its ride result. A turnout code wins first, then a reride prefixed with "RR: ", then the
 * ride code; otherwise the text is empty.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class RideResultConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // At least two values and a bound entry are needed.
                if (values.Length < 2 || values[0] == null)
                {
                    return string.Empty;
                }
                else if (values[0] == DependencyProperty.UnsetValue)
                {
                    return string.Empty;
                }

                var eventEntry = values[0] as EventEntry;
                // A missing ride result is replaced by a new RideResult, so the checks below read
                // its values instead of null.
                var rideResult = values[1] as RideResult ?? new RideResult();

                // Turnout text prefers the loaded turnout data's trimmed code and falls back to
                // the enum description.
                if (eventEntry.TurnoutCodeId != null && eventEntry.TurnoutCodeId != TurnoutCodeIds.Unknown)
                {
                    return string.Format("{0}", eventEntry.TurnoutData != null && !string.IsNullOrWhiteSpace(eventEntry.TurnoutData.Code) ? eventEntry.TurnoutData.Code.SafeTrim() : eventEntry.TurnoutCodeId.GetDescription());
                }
                else if (rideResult.RerideCodeId != null && rideResult.RerideCodeId != RerideCodeIds.Unknown)
                {
                    // Reride text uses the loaded reride code's description, or the enum
                    // description when none is loaded.
                    return string.Format("RR: {0}", rideResult.RerideCode != null && !string.IsNullOrWhiteSpace(rideResult.RerideCode.Description) ? rideResult.RerideCode.Description.SafeTrim() : rideResult.RerideCodeId.GetDescription());
                }
                else if (rideResult.RideCodeId != null && rideResult.RideCodeId != RideCodeIds.Unknown)
                {
                    // The ride code shows its trimmed code, or empty when the code entity is not
                    // loaded.
                    return string.Format("{0}", rideResult.RideCode != null ? rideResult.RideCode.Code.SafeTrim() : string.Empty);
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                var exceptionMessage = ex.Message;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
