/*
 * Date and time helpers: lenient parsing that falls back to a default or null, business-day
 * stepping over weekends, time-zone conversion through Windows zone IDs, and a fixed compact text
 * format. ToUrlSafeString writes that format and ParseDateTime reads it back.
 */
namespace Jalranor.Common.Util
{
    using System;
    using System.Globalization;

    public static class DateTimeUtil
    {
        /// <summary>
        /// Zero ticks, which equals DateTime.MinValue.
        /// </summary>
        public static readonly DateTime EMPTY_DATE = new DateTime(0L);

        private const string DateFormat = "yyyy-MM-dd-HHmmss";

        /// <summary>
        /// Null or empty text is invalid. Otherwise DateTime.TryParse decides, using the current
        /// culture. The starting value of parsedValue is overwritten and never used.
        /// </summary>
        public static bool IsValidDateTime(string dateTimeText)
        {
            if (string.IsNullOrEmpty(dateTimeText))
            {
                return false;
            }

            var parsedValue = DateTime.Now;
            return DateTime.TryParse(dateTimeText, out parsedValue);
        }

        /// <summary>
        /// Invalid text gives DateTime.MinValue instead of throwing.
        /// </summary>
        public static DateTime Parse(string dateTimeText)
        {
            return IsValidDateTime(dateTimeText) ? DateTime.Parse(dateTimeText) : default(DateTime);
        }

        public static DateTime? ParseNullable(string dateTimeText)
        {
            return IsValidDateTime(dateTimeText) ? DateTime.Parse(dateTimeText) : default(DateTime?);
        }

        /// <summary>
        /// Steps one calendar day at a time in the direction of days and counts only weekdays.
        /// Friday plus 1 gives Monday, and Monday minus 1 gives Friday. With days = 0 the step is
        /// zero and the loop runs once, so the date comes back unchanged. Holidays are not
        /// considered.
        /// </summary>
        public static DateTime AddBusinessDays(int days, DateTime date)
        {
            var sign = Convert.ToDouble(Math.Sign(days));
            var unsignedDays = Math.Sign(days) * days;
            var count = 0;
            do
            {
                date = date.AddDays(sign);
                if (IsWorkDay(date))
                {
                    count++;
                }
            }
            while (count < unsignedDays);

            return date;
        }

        public static bool IsWorkDay(DateTime date)
        {
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>
        /// Resetting Kind to Unspecified makes the conversion treat the ticks as "GMT Standard
        /// Time" clock time whatever Kind they carried. The target zone is looked up by the current
        /// system zone's standard name.
        /// </summary>
        public static DateTime ToLocalTimeZone(DateTime greenwitchTime)
        {
            var timeZoneInfo = TimeZone.CurrentTimeZone;
            greenwitchTime = new DateTime(greenwitchTime.Ticks, DateTimeKind.Unspecified);
            var olsonTimeZoneId = "GMT Standard Time";

            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(
                greenwitchTime,
                olsonTimeZoneId,
                timeZoneInfo.StandardName);
        }

        /// <summary>
        /// ConvertTimeFromUtc rejects a Local-kind input with ArgumentException, and it treats an
        /// Unspecified input as UTC.
        /// </summary>
        public static DateTime ToMountainTime(this DateTime input)
        {
            var mountainZone = TimeZoneInfo.FindSystemTimeZoneById("Mountain Standard Time");
            return TimeZoneInfo.ConvertTimeFromUtc(input, mountainZone);
        }

        /// <summary>
        /// SpecifyKind changes the label without shifting the clock value. The implicit conversion
        /// then takes the local offset for Local or Unspecified and zero for Utc.
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this DateTime input, DateTimeKind dateTimeKind = DateTimeKind.Local)
        {
            var newTime = DateTime.SpecifyKind(input, dateTimeKind);
            return newTime;
        }

        /// <summary>
        /// Keeps the clock time and drops the offset, so the result has Unspecified kind.
        /// </summary>
        public static DateTime ToDateTime(this DateTimeOffset input)
        {
            return input.DateTime;
        }

        public static DateTime? ToNullable(this DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return null;
            }

            return input;
        }

        /// <summary>
        /// Needs an exact match to the format under the invariant culture and throws
        /// FormatException otherwise. The result has Unspecified kind, so text written by
        /// ToUrlSafeString comes back as its UTC clock value.
        /// </summary>
        public static DateTime ParseDateTime(this string input, string format = DateFormat)
        {
            return DateTime.ParseExact(input, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Values are converted to UTC before formatting, except MinValue, which is formatted as it
        /// is.
        /// </summary>
        public static string ToUrlSafeString(this DateTime input, string format = DateFormat)
        {
            if (input != DateTime.MinValue)
            {
                input = input.ToUniversalTime();
            }

            return input.ToString(format);
        }
    }
}
