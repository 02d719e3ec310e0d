/*
 * Shows a penalty control when the bound penalty type list contains an enabled entry whose kind
 * matches the converter parameter. Unlike the multi-value penalty converter, it does not check
 * which events are bound.
 */
using System;
using System.Windows;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class EventPenaltyVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var penaltyTypes = value as List<PenaltyTypeModel>;
                var eventPenaltyType = EventPenaltyTypeIds.Unknown;

                // Null or empty lists, a null parameter and a name that does not parse as
                // EventPenaltyTypeIds all fall through to Collapsed.
                if (penaltyTypes != null && penaltyTypes.Any() && parameter != null && Enum.TryParse(parameter.ToString().SafeTrim(), out eventPenaltyType))
                {
                    // The parameter is trimmed before parsing, so surrounding spaces in the XAML
                    // text still match.
                    return penaltyTypes.Count(x => x.PenaltyType == eventPenaltyType && x.IsEnabled) > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                var exceptionMessage = ex.Message;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
