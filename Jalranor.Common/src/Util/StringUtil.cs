/*
 * String helpers, most of them extension methods, for digit extraction, casing, pipe and delimiter
 * joins and splits, validation regexes, phone formatting, masking, fixed-width padding, list
 * membership, and lookups of state names, timed event codes and number words. The static
 * constructor fills the shared states Hashtable once, and StateAbbreviationFromCode is its only
 * reader. SafeTrim's null-to-empty rule carries into InList, DoBoolParseFromString,
 * ParseIntListFromString and StateAbbreviationFromCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Util
{
    /// <summary>
    /// Commonly used string methods
    /// </summary>
    public static class StringUtil
    {
        #region Constructors

        /// <summary>
        /// Maps two-letter state and province codes to short display names; keys are case-sensitive
        /// strings and lookups return object.
        /// </summary>
        private static Hashtable states;
        /// <summary>
        /// Runs once before any StringUtil member is used. Hashtable.Add throws on a duplicate key,
        /// which would fail the type initializer and make the whole class unusable.
        /// </summary>
        static StringUtil()
        {
            //
            // Map the Country and State Abbreviations to Full Name
            //
            states = new Hashtable();
            states.Add("AK", "Alaska");
            states.Add("AL", "Ala.");
            states.Add("AZ", "Ariz.");
            states.Add("AR", "Ark.");
            states.Add("CA", "Calif.");
            states.Add("CO", "Colo.");
            states.Add("CT", "Conn.");
            states.Add("DE", "Del.");
            states.Add("FL", "Fla.");
            states.Add("GA", "Ga.");
            states.Add("HI", "Hawaii");
            states.Add("ID", "Idaho");
            states.Add("IL", "Ill.");
            states.Add("IA", "Iowa");
            states.Add("IN", "Ind.");
            states.Add("KS", "Kan.");
            states.Add("KY", "Ky.");
            states.Add("LA", "La.");
            states.Add("MD", "Md.");
            states.Add("MA", "Mass.");
            states.Add("ME", "Maine");
            states.Add("MI", "Mich.");
            states.Add("MN", "Minn.");
            states.Add("MS", "Miss.");
            states.Add("MO", "Mo.");
            states.Add("MT", "Mont.");
            states.Add("NE", "Neb.");
            states.Add("NV", "Nev.");
            states.Add("NH", "N.H.");
            states.Add("NJ", "N.J.");
            states.Add("NM", "N.M.");
            states.Add("NY", "N.Y.");
            states.Add("NC", "N.C.");
            states.Add("ND", "N.D.");
            states.Add("OH", "Ohio");
            states.Add("OK", "Okla.");
            states.Add("OR", "Ore.");
            states.Add("PA", "Pa.");
            states.Add("RI", "RI.");
            states.Add("SC", "S.C.");
            states.Add("SD", "S.D.");
            states.Add("TN", "Tenn.");
            states.Add("TX", "Texas");
            states.Add("UT", "Utah");
            states.Add("VT", "Vt.");
            states.Add("VA", "Va.");
            states.Add("WA", "Wash.");
            states.Add("WV", "W.Va.");
            states.Add("WI", "Wis.");
            states.Add("WY", "Wyo.");
            states.Add("AB", "Alberta");
            states.Add("BC", "British Columbia");
            states.Add("NB", "New Brunswick");
            states.Add("ON", "Ontario");
            states.Add("QB", "Quebec");
        }

        #endregion Constructors

        #region General Methods

        /// <summary>
        /// Strips every non-digit, so "a1-b2 3" becomes "123"; a null input throws.
        /// </summary>
        public static string GetNumbers(this string inputString)
        {
            return Regex.Replace(inputString, @"[\D]", string.Empty);
        }


        /// <summary>
        /// Uppercases the first character, lowercases the rest, then uppercases each character
        /// after a space, tab, newline or period, so "hELLO wORLD.abc" becomes "Hello World.Abc".
        /// Needs at least one character, since Substring(0, 1) throws on an empty string.
        /// </summary>
        public static string ProperCase(this string strParam)
        {
            string strTempString;
            string strResult;

            strResult = strParam.Substring(0, 1).ToUpper();
            strParam = strParam.Substring(1).ToLower();
            strTempString = "";
            for (int i = 0; i < strParam.Length; i++)
            {
                // Holds the previous character of the lowercased remainder; it stays empty at i =
                // 0, whose predecessor is the first character already handled.
                if (i > 0)
                {
                    strTempString = strParam.Substring(i - 1, 1);
                }

                if (strTempString.Equals(" ") || strTempString.Equals("\t") || strTempString.Equals("\n") || strTempString.Equals("."))
                {
                    strResult = strResult + strParam.Substring(i, 1).ToUpper();
                }
                else
                {
                    strResult = strResult + strParam.Substring(i, 1);
                }
            }

            return strResult;
        }


        /// <summary>
        /// Trims each item, joins with "|" and strips pipes from both ends, so {" a ", "b", ""}
        /// gives "a|b". A string[] argument binds to this overload, not to the generic one.
        /// </summary>
        public static string BuildPipedStringFromArray(this string[] strings)
        {
            StringBuilder returnValue = new StringBuilder();

            foreach (string item in strings)
            {
                returnValue.Append(item.Trim());
                returnValue.Append("|");
            }

            return (returnValue.ToString().Trim(new char[] { '|' }));
        }


        /// <summary>
        /// Appends each value through ToString without trimming, so {1, 2, 3} gives "1|2|3"; a null
        /// element adds only its separator.
        /// </summary>
        public static string BuildPipedStringFromArray<T>(this T[] values)
        {
            StringBuilder returnValue = new StringBuilder();

            foreach (T item in values)
            {
                returnValue.Append(item);
                returnValue.Append("|");
            }

            return (returnValue.ToString().Trim(new char[] { '|' }));
        }


        /// <summary>
        /// Whole-text match: word characters, hyphens and dots, an @, then either a bracketed
        /// prefix of three dotted 1-3 digit groups or dotted labels, ending in 2-4 letters or 1-3
        /// digits and an optional closing bracket.
        /// </summary>
        public static bool IsValidEmail(this string emailText)
        {
            return Regex.IsMatch(emailText, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }


        public static bool IsValidUrl(this string urlText)
        {
            return Regex.IsMatch(urlText, @"((ht|f)tp(s?))(:((\/\/)(?!\/)))(((w){3}\.)?)([a-zA-Z0-9\-_]+(\.(com|edu|gov|int|mil|net|org|biz|info|name|pro|museum|co\.uk)))");
        }


        /// <summary>
        /// Only ten-character input that decimal.Parse accepts is formatted, so "1234567890"
        /// becomes "(123) 456-7890"; other lengths and unparsable text come back trimmed. A null
        /// input throws on Trim.
        /// </summary>
        public static string FormatUsaPhone(this string phone)
        {
            phone = phone.Trim();
            if (phone.Length == 10)
            {
                decimal phoneNumber;

                try
                {
                    phoneNumber = decimal.Parse(phone);
                    return phoneNumber.ToString("(###) ###-####");
                }
                catch
                {
                    return phone;
                }
            }

            return phone;
        }


        /// <summary>
        /// Keeps the last length characters behind "***-**-", so "123456789" with 4 gives
        /// "***-**-6789"; null or shorter input is returned as is.
        /// </summary>
        public static string Mask(this string ssn, int length)
        {
            //digits to mask
            if (ssn == null || ssn.Length < length)
            {
                return ssn;
            }

            return "***-**-" + ssn.Substring(ssn.Length - length, length);
        }


        /// <summary>
        /// Null, "" and whitespace-only input give "[None]"; anything else comes back trimmed, so "
        /// ab " gives "ab".
        /// </summary>
        public static string GetNoneForEmptyString(this string value)
        {
            if (value != null)
            {
                value = value.Trim();
            }

            if (string.IsNullOrEmpty(value))
            {
                return "[None]";
            }
            else
            {
                return value;
            }
        }


        /// <summary>
        /// Never returns null: null and empty give "", and whitespace-only input trims to "".
        /// </summary>
        public static string SafeTrim(this string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value.Trim();
            }
            else
            {
                return "";
            }
        }


        public static bool InList(this string value, List<string> checkValues, bool doTrims, bool caseInsensitiveMatch)
        {
            if (checkValues == null || checkValues.Count == 0)
            {
                return false;
            }

            // A null value, or no options, falls back to List.Contains, an exact match in which a
            // null value equals a null entry; this also keeps the loop below from calling ToUpper
            // on a null value.
            if (value == null || (!doTrims && !caseInsensitiveMatch))
            {
                return checkValues.Contains(value);
            }

            // Each entry is tried against every enabled comparison: " abc " matches "ABC" with
            // both flags set but not with doTrims alone. With doTrims, a null entry trims to ""
            // and so matches a blank value such as "  ".
            foreach (string item in checkValues)
            {
                if (doTrims && caseInsensitiveMatch && item.SafeTrim().ToUpper() == value.SafeTrim().ToUpper())
                {
                    return true;
                }

                if (doTrims && item.SafeTrim() == value.SafeTrim())
                {
                    return true;
                }

                if (caseInsensitiveMatch && item != null && item.ToUpper() == value.ToUpper())
                {
                    return true;
                }

                if (item == value)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Negates InList, so a null or empty list gives true.
        /// </summary>
        public static bool NotInList(this string value, List<string> checkValues, bool doTrims, bool caseInsensitiveMatch)
        {
            return !value.InList(checkValues, doTrims, caseInsensitiveMatch);
        }


        /// <summary>
        /// Puts delimiter only between elements, with null treated as empty, so {"a", "b", "c"}
        /// with ", " gives "a, b, c". A null or empty list gives "", and a null element adds
        /// nothing.
        /// </summary>
        public static string ToMultiLineString(this List<string> value, string delimiter)
        {
            string output = string.Empty;

            if (value == null || value.Count == 0)
            {
                return output;
            }

            bool doDelimiter = false;

            foreach (string element in value)
            {
                if (doDelimiter)
                {
                    output += (delimiter ?? string.Empty);
                }

                output += element;
                doDelimiter = true;
            }

            return output;
        }


        /// <summary>
        /// Splits on the exact delimiter and keeps empty pieces, so "a||b" with "|" gives {"a", "",
        /// "b"}; null or "" input returns null, not an empty list.
        /// </summary>
        public static List<string> ParseMutliLineString(this string value, string delimiter)
        {
            List<string> rList = null;

            if (value != null && value != string.Empty)
            {
                string[] parsedValues = value.Split(new string[] { delimiter }, StringSplitOptions.None);
                if (parsedValues != null && parsedValues.Length > 0)
                {
                    rList = new List<string>();
                    foreach (string p in parsedValues)
                    {
                        rList.Add(p);
                    }
                }
            }

            return rList;
        }


        /// <summary>
        /// Keeps only pieces that int.TryParse accepts, so "1, 2,x,3" with "," gives {1, 2, 3}; bad
        /// pieces are dropped silently, and null or blank input gives an empty list, never null.
        /// </summary>
        public static List<int> ParseIntListFromString(this string value, string delimiter)
        {
            List<int> returnValue = new List<int>();

            string rawString = value.SafeTrim();


            if (rawString != null && rawString.Length > 0)
            {
                string[] idStrings = rawString.Split(new string[] { delimiter }, StringSplitOptions.None);
                if (idStrings != null && idStrings.Length > 0)
                {
                    int tempInt = 0;
                    foreach (string tempStr in idStrings)
                    {
                        if (int.TryParse(tempStr, out tempInt))
                        {
                            returnValue.Add(tempInt);
                        }
                    }
                }
            }

            return returnValue;
        }


        /// <summary>
        /// Pads with spaces or cuts to exactly length: "abc" with 5 gives "abc  ", "abcdef" with 4
        /// gives "abcd", and null or "" gives length spaces.
        /// </summary>
        public static string SafeFixLength(this string value, int length)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length < length)
                {
                    return value.PadRight(length);
                }
                else if (value.Length > length)
                {
                    return value.Substring(0, length);
                }
                else
                {
                    return value;
                }
            }
            else
            {
                return "".PadRight(length);
            }
        }


        public static string SafeFixLength(this string value, bool escapeSingleTicksForSQL, int length)
        {
            string procValue = string.IsNullOrEmpty(value) ? "".PadRight(length) :
                                          value.Length < length ? value.PadRight(length) :
                                                                    value.Length == length ? value : value.Substring(0, length);

            // Quotes are doubled after the length is fixed, so the result can exceed length:
            // "it's" with 4 stays "it's" and then becomes "it''s", five characters.
            if (escapeSingleTicksForSQL)
            {
                return procValue.Replace("'", "''");
            }
            else
            {
                return procValue;
            }
        }


        /// <summary>
        /// Cuts into pieces of at most maxChunkSize, so "abcdefg" with 3 gives "abc", "def", "g";
        /// null gives an empty list. maxChunkSize must be positive for the loops to advance.
        /// </summary>
        public static List<string> SplitIntoChunks(this string str, int maxChunkSize, string[] optionalChunkDelimiters)
        {
            List<string> returnList = new List<string>();

            if (str != null)
            {
                // With delimiters, the string is split first with empty parts removed, and each
                // part is chunked on its own with the delimiters dropped: "ab\n\ncdef" with {"\n"}
                // and 3 gives "ab", "cde", "f".
                if (optionalChunkDelimiters != null && optionalChunkDelimiters.Length > 0)
                {
                    string[] delimitedStringList = str.Split(optionalChunkDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (delimitedStringList != null && delimitedStringList.Length > 0)
                    {
                        foreach (string div in delimitedStringList)
                        {
                            for (int i = 0; i < div.Length; i += maxChunkSize)
                            {
                                returnList.Add(div.Substring(i, Math.Min(maxChunkSize, div.Length - i)));
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < str.Length; i += maxChunkSize)
                    {
                        returnList.Add(str.Substring(i, Math.Min(maxChunkSize, str.Length - i)));
                    }
                }
            }

            return returnList;
        }


        /// <summary>
        /// True only for "1", "true", "t", "y" or "yes", in any case and ignoring outer spaces;
        /// anything else, null included, is false.
        /// </summary>
        public static bool DoBoolParseFromString(this string value)
        {
            if (value.SafeTrim() == "1" ||
                value.SafeTrim().ToUpper() == "TRUE" ||
                value.SafeTrim().ToUpper() == "T" ||
                value.SafeTrim().ToUpper() == "Y" ||
                value.SafeTrim().ToUpper() == "YES")
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Inserts a space before each uppercase letter not already after a space, so "FirstName"
        /// gives "First Name" and "ABC" gives "A B C". The first character is skipped, and null is
        /// returned as is.
        /// </summary>
        public static string TitleCase(this string input)
        {
            if (input == null)
            {
                return input;
            }

            string workString = input;

            // Walks backward and tests the unmodified input, so an insert at i shifts only later
            // characters and earlier indices still line up with workString.
            for (int i = input.Length - 1; i > 0; --i)
            {
                if (char.IsUpper(input[i]) && input[i-1] != ' ')
                {
                    workString = workString.Insert(i, " ");
                }
            }

            return workString;
        }

        /// <summary>
        /// Called without an argument, CallerMemberName fills callerName with the caller's member
        /// name, so a call from Load returns "Load"; an explicit argument comes back unchanged.
        /// </summary>
        public static string GetCurrentMethodName([CallerMemberName]string callerName = null)
        {
            return callerName;
        }

        /// <summary>
        /// Removes each listed sequence wherever it occurs, case-sensitively and in list order, so
        /// "Acme, Ltd." loses ", Ltd" and then "." to give "Acme". A null name throws on Contains.
        /// </summary>
        public static string CleanGroupName(string groupname)
        {
            string strGroupName = groupname;

            // Comma forms come before their space forms, and the bare "." runs last, removing any
            // period left by earlier entries along with every other period in the name.
            List<string> stripSequences = new List<string>{", Llc", ", Ltd", ", LLC", ", LTD", ",LLC", ",Llc", ",Ltd", ",LTD", ", Ltd.", ", LTD.", ",Ltd.", ",LTD.", ", Inc", ",Inc", ", INC", ",INC", ", LLC.", ",LLC.", ", Llc.", ", LLC.", ", Inc.", ", INC.", " Llc", " LLC", " Ltd", " LTD", " INC", "."};
            foreach (string sequence in stripSequences)
            {
                strGroupName = strGroupName.Contains(sequence) ? strGroupName.Replace(sequence, string.Empty) : strGroupName;
            }

            return strGroupName;
        }
        
        /// <summary>
        /// Null becomes "" and the code is trimmed; only an exact, case-sensitive match with one of
        /// the eight listed codes gives true, so "td" gives false.
        /// </summary>
        public static bool IsTimedEvent(string code)
        {
            var isTimed = false;

            code = (code ?? "").Trim();
            if (code == "TD" || code == "CR" || code == "SW" || code == "TR" || code == "TRHL" || code == "TRHD" || code == "GB" || code == "SR")
            {
                isTimed = true;
            }

            return isTimed;
        }

        //Note: This only applies to AP events
        public static string GetAPEventDescription(Jalranor.Common.Enum.ZensavanEventIds eventId)
        {
            // TRHD and TRHL share the TR description.
            if (eventId == ZensavanEventIds.TRHD || eventId == ZensavanEventIds.TRHL)
            {
                eventId = ZensavanEventIds.TR;
            }

            var description = Jalranor.Common.Util.EnumerateUtil.GetDescription(eventId);

            // Lowercases each occurrence of Riding, Bronc, Roping, Wrestling and Racing, so a
            // description "Team Roping" would come out as "Team roping"; other capitals stay.
            if (description.Contains("Riding"))
            {
                description = description.Replace("Riding", "riding");
            }
            if (description.Contains("Bronc"))
            {
                description = description.Replace("Bronc", "bronc");
            }
            if (description.Contains("Roping"))
            {
                description = description.Replace("Roping", "roping");
            }
            if (description.Contains("Wrestling"))
            {
                description = description.Replace("Wrestling", "wrestling");
            }
            if (description.Contains("Racing"))
            {
                description = description.Replace("Racing", "racing");
            }

            return description;
        }

        /// <summary>
        /// Returns the mapped name for the trimmed code, so " TX " gives "Texas". Unknown codes,
        /// including lowercase ones such as "tx", come back trimmed, and null or "" gives "".
        /// </summary>
        public static string StateAbbreviationFromCode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return (!states.Contains(value.SafeTrim())) ? value.SafeTrim() : states[value.SafeTrim()].ToString(); 
        }

        /// <summary>
        /// 1 - "one",
        /// 2 - "two",
        /// ..
        /// 20 - "twenty"
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static string GetNumberText(int number)
        {
            string[] numberWords = { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eightteen", "nineteen", "twenty" };

            // Only 1 to 20 are covered, read at index number - 1 (3 gives "three"); zero,
            // negatives and values over 20 give an empty string.
            if (number > 0 && number < 21)
            {
                return numberWords[number - 1];
            }

            return string.Empty;
        }

        #endregion General Methods
    }
}
