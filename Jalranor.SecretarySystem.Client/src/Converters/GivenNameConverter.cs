/*
 * Produces given-name text for a bound Member or ContestantModel by passing either type's four
 * name parts to PersonNameHelper.GetGivenName. Null binds to an empty string, any other type
 * throws, and the conversion only goes one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalranor.Common.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class GivenNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Type patterns never match null, so a null value reaches the null case. A new
            // bindable person type needs its own case here, or it falls to the exception.
            switch (value)
            {
                case Member member:
                    return PersonNameHelper.GetGivenName((member).FirstName, (member).LastName, (member).Nickname, (member).Suffix);
                case ContestantModel contestantModel:
                    return PersonNameHelper.GetGivenName((contestantModel).FirstName, (contestantModel).LastName, (contestantModel).Nickname, (contestantModel).Suffix);
                case null:
                    return string.Empty;
                default:
                    throw new InvalidOperationException("Unknown type encountered while trying to convert to GivenName");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("GivenNameConverter ConvertBack not implemented");
        }
    }
}
