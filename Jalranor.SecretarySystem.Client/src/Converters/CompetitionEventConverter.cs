/*
 * Turns a bound collection of nullable event ids into one comma-separated display string and drops
 * null entries; the conversion only goes one way.
 */
using Jalranor.Common.Enum;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class CompetitionEventConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is null or is not a sequence of nullable EventIds fails this cast, so
            // the result is an empty string rather than an error.
            var competitionEvents = value as IEnumerable<EventIds?>;
            if (competitionEvents == null)
            {
                return "";
            }

            // format all non-null competition events into a comma-separated list
            return string.Join(", ", competitionEvents
                .Where((e) => e != null)
                .Select((e) => e.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
