/*
 * Turns a Member entity or a ContestantModel into one display string by passing its first name,
 * last name and nickname to PersonNameHelper.GetDisplayName. A null binding value yields an empty
 * string, and conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalranor.Common.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class DisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case Member item:
                    return PersonNameHelper.GetDisplayName(item.FirstName, item.LastName, item.Nickname);
                case ContestantModel contestant:
                    return PersonNameHelper.GetDisplayName(contestant.FirstName, contestant.LastName, contestant.Nickname);
                case null:
                    return string.Empty;
                default:
                    // Any other type throws instead of returning a blank, so a binding fed the
                    // wrong object fails rather than showing an empty name.
                    throw new InvalidOperationException("Unknown type encountered while trying to convert to DisplayName");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
