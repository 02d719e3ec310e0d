/*
 * Turns a download problem record into a single readable message. The setters fill in the warning
 * type, event, competition, section, member list and free text, and FormattedWarningMessage builds
 * the text from them on each read. MemberKeyInfo supplies one entry of the member list.
 */
namespace Jalranor.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Jalranor.Common.Enum;
    using Jalranor.Common.Util;

    public class MemberKeyInfo
    {
        public CardTypeIds CardType { get; set; }

        public int MemberNumber { get; set; }

        public string Name { get; set; }
    }

    public class DownloadWarning
    {
        public DownloadWarningType WarningType { get; set; }

        public EventIds EventId { get; set; }

        public CompetitionType CompetitionType { get; set; }

        public int? CompetitionNumber { get; set; }

        public int? Section { get; set; }

        public List<MemberKeyInfo> Members { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// An Unknown warning type gives either the trimmed Message or a fixed fallback. Any other
        /// type gives the type description followed by the event, competition and member parts, and
        /// each of those parts may be empty.
        /// </summary>
        public string FormattedWarningMessage
        {
            get
            {
                if (this.WarningType == DownloadWarningType.Unknown && !string.IsNullOrWhiteSpace(this.Message))
                {
                    return this.Message.SafeTrim();
                }

                if (this.WarningType == DownloadWarningType.Unknown)
                {
                    return "Unknown Download Error";
                }

                var eventPart = this.EventId == EventIds.Unknown ? string.Empty : this.EventId.GetEventCode() + ": ";

                // A null CompetitionNumber or Section fails the "> 0" test, so both act like zero.
                // For example, number 3 with section 2 gives "<competition description> 3 Section
                // 2", and number 3 with a null section gives "<competition description> 3".
                var competitionPart = this.CompetitionType == CompetitionType.Unknown || !(this.CompetitionNumber > 0)
                                          ? string.Empty
                                          : $"{this.CompetitionType.GetDescription()} {this.CompetitionNumber}{(!(this.Section > 0) ? string.Empty : " Section " + this.Section)}";

                // One member is written inline. With two or more members, each one goes on its own
                // line indented by six spaces, including the first.
                var memberpart = this.Members != null && this.Members.Count > 0
                                 ? (this.Members.Count == 1 ? string.Empty : Environment.NewLine + "      ")
                                   + string.Join(
                                       Environment.NewLine + "      ",
                                       this.Members.Select(
                                           x => $"{x.CardType.GetDescription()} #{x.MemberNumber} {x.Name.SafeTrim()}"))
                                 : string.Empty;

                // Parts are joined with two spaces whether or not they are empty, so a missing
                // part leaves extra spaces in the text.
                return $"{this.WarningType.GetDescription()} {eventPart}  {competitionPart}  {memberpart}";
            }
        }
    }
}
