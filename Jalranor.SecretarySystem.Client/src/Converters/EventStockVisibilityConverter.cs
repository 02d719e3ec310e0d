/*
 * Shows a control when the binding holds any event other than AA; the value can be a list of event
 * ids or a single Event entity. When nothing qualifies, the result is Hidden by default, or
 * Collapsed when requested through the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class EventStockVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a string parameter equal to "Collapsed" in any letter case picks Collapsed,
            // which frees the layout space; otherwise Hidden keeps the space.
            var isCollapsed = parameter != null && parameter is string && parameter.ToString().Equals("Collapsed", StringComparison.InvariantCultureIgnoreCase);
            var noResultsVisibility = isCollapsed ? Visibility.Collapsed : Visibility.Hidden;

            if (value != null && value is List<EventIds>)
            {
                var valueList = ((List<EventIds>)value);

                // A list of just AA, or an empty list, gives the no-results visibility; adding any
                // other event makes it Visible.
                return valueList.Count(x => x != EventIds.AA) > 0 ? Visibility.Visible : noResultsVisibility;
            }

            var valueAsEvent = value as Event;
            if (valueAsEvent != null)
            {
                return valueAsEvent.EventId != EventIds.AA ? Visibility.Visible : noResultsVisibility;
            }

            // Null and any other value type also get the no-results visibility.
            return noResultsVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
