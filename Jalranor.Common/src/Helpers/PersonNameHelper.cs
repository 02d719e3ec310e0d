/*
 * Formats a person's first, last and nick names and suffix into display strings, either last name
 * first or in natural order. A nickname is added only when it is non-empty and differs from the
 * first name, ignoring case. The exception is GetDisplayName, where any nickname replaces the
 * first name. Null parts show as empty text.
 */
using System;

namespace Jalranor.Common.Helpers
{
    public static class PersonNameHelper
    {
        public static string GetGivenName(string firstName, string lastName, string nickName)
        {
            // ("John", "Smith", "Johnny") gives "Smith, John (Johnny)", while a nickname of "JOHN"
            // gives "Smith, John".
            if (!string.IsNullOrEmpty(nickName) && !string.Equals(nickName, firstName, StringComparison.InvariantCultureIgnoreCase))
            {
                return $"{lastName}, {firstName} ({nickName})";
            }
            else
            {
                return $"{lastName}, {firstName}";
            }
        }

        /// <summary>
        /// The suffix follows the first name and comes before any nickname, as in "Smith, John Jr
        /// (Johnny)". A null or empty suffix hands off to the three-argument overload.
        /// </summary>
        public static string GetGivenName(string firstName, string lastName, string nickName, string suffix)
        {
            if (!string.IsNullOrEmpty(suffix))
            {
                if (!string.IsNullOrEmpty(nickName) && !string.Equals(nickName, firstName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return $"{lastName}, {firstName} {suffix} ({nickName})";
                }
                else
                {
                    return $"{lastName}, {firstName} {suffix}";
                }
            }
            else
            {
                return GetGivenName(firstName, lastName, nickName);
            }
        }

        /// <summary>
        /// The nickname is used even when it equals the first name: ("John", "Smith", "Johnny")
        /// gives "Smith, Johnny".
        /// </summary>
        public static string GetDisplayName(string firstName, string lastName, string nickName)
        {
            if (string.IsNullOrEmpty(nickName))
            {
                return $"{lastName}, {firstName}";
            }
            else
            {
                return $"{lastName}, {nickName}";
            }
        }

        /// <summary>
        /// Natural order with the suffix last, as in "John (Johnny) Smith Jr".
        /// </summary>
        public static string GetNickName(string firstName, string lastName, string nickName, string suffix)
        {
            if (!string.IsNullOrEmpty(suffix))
            {
                if (!string.IsNullOrEmpty(nickName) && !string.Equals(nickName, firstName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return $"{firstName} ({nickName}) {lastName} {suffix}";
                }
                else
                {
                    return $"{firstName} {lastName} {suffix}";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(nickName) && !string.Equals(nickName, firstName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return $"{firstName} ({nickName}) {lastName}";
                }
                else
                {
                    return $"{firstName} {lastName}";
                }
            }
        }
    }
}
