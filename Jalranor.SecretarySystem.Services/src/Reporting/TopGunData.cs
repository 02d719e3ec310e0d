/*
 * Holds one ranked contestant row for a top-earners report: ranking, identifiers, events, winnings
 * and event ordering. Two read-only properties derive the printed name and hometown from the raw
 * stored fields.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    using System;
    using Jalranor.Common.Enum;

    public class TopGunData
    {
        public int Ranking { get; set; }

        public int MemberId { get; set; }

        public int ContestantNumber { get; set; }

        /// <summary>
        /// The published name wins whenever it is non-empty. Given PublishName "J. Doe" and
        /// Fullname "Jane Doe", the report shows "J. Doe"; with an empty PublishName it shows "Jane
        /// Doe".
        /// </summary>
        public string Contestant
        {
            get { return !string.IsNullOrEmpty(PublishName) ? PublishName : Fullname; }
        }

        public string Events { get; set; }

        /// <summary>
        /// A hometown is shown only when both city and state are non-empty, for example "Tulsa" and
        /// "OK" give "Tulsa, OK". If either part is missing the result is an empty string, so the
        /// report never prints a half-filled hometown.
        /// </summary>
        public string Hometown
        {
            get
            {
                return !string.IsNullOrEmpty(HometownCity) && !string.IsNullOrEmpty(HometownState) ? $"{HometownCity}, {HometownState}" : Convert.ToString(string.Empty);
            }
        }
        public decimal Winnings { get; set; }

        public string Fullname { get; set; }

        public string PublishName { get; set; }

        public string HometownCity { get; set; }

        public string HometownState { get; set; }

        public EventIds? EventId { get; set; }

        public int EventOrder { get; set; }

        public string EventCode { get; set; }
    }
}
