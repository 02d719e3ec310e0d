/*
 * Shows a member as "Last, First". When the member has a card type, it adds " - " followed by that
 * card type's legacy prefix and the member number. Non-members show as empty, and ConvertBack is
 * not supported.
 */
using System;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class ReplacementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueAsMember = value as Member;
            if (valueAsMember == null) return "";
            var returnValue = valueAsMember.LastName + ", " + valueAsMember.FirstName;
            if (valueAsMember.CardType == null) return returnValue;
            // With legacy prefix "P" and member number 12, the text becomes "Last, First - P 12".
            return returnValue + " - " + valueAsMember.CardType.LegacyPrefix + " " + valueAsMember.MemberNumber;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
