/*
 * One entry in a rodeo event: nullable person, stock and team ids for what is entered, an optional
 * turnout code, current go and competition positions, and the original competition event and
 * positions kept alongside them.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class EventEntryModel : ZensavanModelBase
    {
        public int EventEntryId { get; set; }
        public int RodeoId { get; set; }
        public TurnoutCodeIds? TurnoutCodeId { get; set; }

        /// <summary>
        /// Only populated for Animals
        /// </summary>
        public int? CompetitionEventId { get; set; }

        public int? PersonId { get; set; }
        public int? StockId { get; set; }
        public int? TeamId { get; set; }
        public int GoPosition { get; set; }
        public int CompetitionPosition { get; set; }

        /// <summary>
        /// Only populated for AO Go Round Events
        /// </summary>
        public int? OriginalCompetitionEventId { get; set; }
        public int OriginalGoPosition { get; set; }
        public int OriginalCompetitionPosition { get; set; }

        /// <summary>
        /// IsFeatured and JudgesDraw are nullable, so null stays distinct from an explicit false.
        /// </summary>
        public bool? IsFeatured { get; set; }

        /// <summary>
        /// Not Stored
        /// </summary>
        public string StockIdentifier { get; set; }
        public bool? JudgesDraw { get; set; }
    }
}
