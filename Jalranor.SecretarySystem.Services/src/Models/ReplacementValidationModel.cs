/*
 * Carries the members and entries involved in replacing one contestant with another. It derives
 * the event and the first go number from the first of the member's event entries.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class ReplacementValidationModel
    {
        public Member OriginalMember { get; set; }
        public Member NewMember { get; set; }
        public Member OtherTeamMember { get; set; }
        /// <summary>
        /// EventId and FirstGoNumber call MemberEvents.First(), so MemberEvents must be set and
        /// hold at least one entry or reading them throws. The list order decides which entry
        /// counts.
        /// </summary>
        public EventIds EventId { get { return MemberEvents.First().CompetitionEvent.EventId; } }
        public bool IsBackToBack { get; set; }
        public int RodeoId { get; set; }
        public int FirstGoNumber { get { return MemberEvents.First().CompetitionEvent.GoNumber; } }
        /// <summary>
        /// A first go number of 0 or less makes both IsSecondOrGreaterGo and IsFirstGo false.
        /// </summary>
        public bool IsSecondOrGreaterGo { get { return FirstGoNumber > 1; } }
        public bool IsFirstGo { get { return FirstGoNumber == 1; } }
        public int FirstSubsequentGoReplacementCount { get; set; }
        public int SecondSubsequentGoReplacementCount { get; set; }
        public List<EventEntry> MemberEvents { get; set; }
        public List<ContestantEvent> NewMemberEvents { get; set; }
    }
}
