/*
 * One event within a competition: go number and type, event, section number, nullable bracket and
 * an all-rides-complete flag. Section may carry a SectionModel and starts null, since no
 * constructor sets it.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CompetitionEventModel : ZensavanModelBase
    {
        public int CompetitionEventId { get; set; }
        public int CompetitionId { get; set; }
        public int GoNumber { get; set; }
        public GoType GoType { get; set; }
        public EventIds EventId { get; set; }
        public int SectionNumber { get; set; }
        public int? BracketId { get; set; }
        public int RodeoId { get; set; }
        public bool AllRidesComplete { get; set; }
        public SectionModel Section { get; set; }
    }
}
