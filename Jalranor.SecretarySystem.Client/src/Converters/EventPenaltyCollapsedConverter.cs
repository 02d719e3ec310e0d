/*
 * Shows a penalty control only when some enabled penalty type of the kind named by the converter
 * parameter applies to at least one bound event. The multi-binding values are the event id list,
 * the penalty type list and an optional parent ride-code selection. A rolling-stock selection
 * hides the control even when a penalty type matches. Every other path, including a thrown
 * exception, collapses it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class EventPenaltyCollapsedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Both the event list and the penalty list must be bound for the control to show.
                if (values.Count() < 2 || values[0] == null || values[1] == null)
                {
                    return Visibility.Collapsed;
                }
                else if (values[0] == DependencyProperty.UnsetValue)
                {
                    return Visibility.Collapsed;
                }

                var eventPenaltyType = EventPenaltyTypeIds.Unknown;
                var eventObj = values[0] as List<EventIds>;
                var penaltyTypes = values[1] as List<PenaltyTypeModel>;

                // The parameter is trimmed and parsed by enum name into EventPenaltyTypeIds; a
                // missing or unparsable name collapses the control.
                if (penaltyTypes != null && penaltyTypes.Any() && parameter != null && Enum.TryParse(parameter.ToString().SafeTrim(), out eventPenaltyType))
                {
                    // A penalty type matches when its kind equals the parameter, it is enabled,
                    // and its EventIds share at least one entry with the bound events. An empty
                    // event list never matches.
                    var result = penaltyTypes.Count(x =>
                        x.PenaltyType == eventPenaltyType &&
                        x.IsEnabled &&
                        eventObj != null && eventObj.Any() &&
                        x.EventIds.Any(z => eventObj.Contains(z))) > 0;

                    var parentModelBase = values != null && values.Length >= 3 && values[2] != null && values[2] != DependencyProperty.UnsetValue
                        ? values[2] as SelectionModelBase<RideCodeIds>
                        : null;
                    // Rolling stock and rolling stock reride selections hide the control whatever
                    // the penalty match.
                    if (parentModelBase != null)
                    {
                        result &= parentModelBase.SelectionItem != RideCodeIds.RollingStock &&
                                   parentModelBase.SelectionItem != RideCodeIds.RollingStockReride;
                    }

                    return result ? Visibility.Visible : Visibility.Collapsed;
                }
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
