/*
 * Turns a bound Member into the contestant name shown in a WPF binding. It uses the member's
 * publish name when set and builds one from the name parts otherwise; ConvertBack wraps typed text
 * in a new Member that carries only that publish name.
 */
using System;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class ContestantPublishNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var _valueAsMember = value as Member;
            // Null or any non-Member value shows as an empty string.
            if (_valueAsMember == null) return "";
            // With no publish name the text is "Last, First Suffix"; the outer Trim drops the
            // trailing space left when Suffix is empty, so "Last, First " becomes "Last, First".
            if (string.IsNullOrWhiteSpace(_valueAsMember.PublishName)) return string.Format("{0}, {1} {2}", _valueAsMember.LastName.SafeTrim(), _valueAsMember.FirstName.SafeTrim(), _valueAsMember.Suffix.SafeTrim()).Trim();
            return _valueAsMember.PublishName.SafeTrim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueAsString = value as string;
            // Null or empty text converts back to an empty string, not to a Member.
            if (string.IsNullOrEmpty(valueAsString)) return "";
            return new Member
            {
                PublishName = valueAsString
            };
        }
    }
}
