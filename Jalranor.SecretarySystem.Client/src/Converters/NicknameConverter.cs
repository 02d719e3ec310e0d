/*
 * Produces nickname text for a bound Member or ContestantModel through
 * PersonNameHelper.GetNickName, with the same cases as GivenNameConverter: null gives an empty
 * string and any other type throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalranor.Common.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class NicknameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both types pass FirstName, LastName, Nickname and Suffix in the same order, so the
            // helper gets the same inputs whichever type is bound.
            switch (value)
            {
                case Member member:
                    return PersonNameHelper.GetNickName((member).FirstName, (member).LastName, (member).Nickname, (member).Suffix);
                case ContestantModel contestantModel:
                    return PersonNameHelper.GetNickName((contestantModel).FirstName, (contestantModel).LastName, (contestantModel).Nickname, (contestantModel).Suffix);
                case null:
                    return string.Empty;
                default:
                    throw new InvalidOperationException("Unknown type encountered while trying to convert to NickName");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
