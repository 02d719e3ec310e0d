/*
 * Shows a control when any bound event belongs to the event type named by the converter parameter,
 * with the type found through LegacyUtil.GetEventType. The positional multi-binding values are the
 * event id list, an optional parent ride-code selection, and an optional bool gate that defaults
 * to true. A rolling-stock selection or a false gate collapses the control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class EventTypeCollapsedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var events = values != null && values.Length >= 1 && values[0] != null && values[0] != DependencyProperty.UnsetValue
                    ? values[0] as List<EventIds>
                    : null;
                var eventType = EventType.Unknown;

                EventType parameterType;
                // A missing or unparsable parameter leaves the type as Unknown, which makes the
                // result false.
                if (parameter != null && parameter != DependencyProperty.UnsetValue && Enum.TryParse(parameter.ToString().SafeTrim(), out parameterType))
                {
                    eventType = parameterType;
                }

                // An empty or missing event list always gives false.
                var result = (events != null && events.Any() && eventType != EventType.Unknown && events.Count(x => LegacyUtil.GetEventType(x) == eventType) > 0);

                var parentModelBase = values != null && values.Length >= 2 && values[1] != null && values[1] != DependencyProperty.UnsetValue
                    ? values[1] as SelectionModelBase<RideCodeIds>
                    : null;
                // Rolling stock and rolling stock reride selections always hide the control.
                if (parentModelBase != null)
                {
                    result &= parentModelBase.SelectionItem != RideCodeIds.RollingStock &&
                               parentModelBase.SelectionItem != RideCodeIds.RollingStockReride;
                }

                // When the third value is absent the gate defaults to true and restricts nothing;
                // a bound false always collapses the control.
                var isVisibleAllowed = values != null && values.Length >= 3 && values[2] != null && values[2] != DependencyProperty.UnsetValue
                    ? (bool) values[2]
                    : true;

                result &= isVisibleAllowed;

                return result ? Visibility.Visible : Visibility.Collapsed;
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
