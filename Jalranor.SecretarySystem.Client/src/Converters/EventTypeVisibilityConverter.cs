/*
 * Single-value version of the event-type check. It returns Visible when the bound event list holds
 * an event of the type named by the parameter, and Hidden otherwise, so the layout space is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class EventTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var events = value as List<EventIds>;
            EventType eventType=EventType.Unknown;

            // A null list, a null parameter, a name that does not parse, a parsed Unknown type or
            // an empty list all give Hidden.
            if (events != null && parameter != null && Enum.TryParse(parameter.ToString().SafeTrim(), out eventType))
            {
                return events != null && events.Any() && eventType!=EventType.Unknown  && events.Count(x => LegacyUtil.GetEventType(x) == eventType) > 0 ? Visibility.Visible : Visibility.Hidden;
            }

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
