/*
 * Holds one default go position for a rule set, keyed by event, competition type, go type and go
 * sequence number, with its place type and value.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class RuleSetGoPositionDefaultModel : ZensavanModelBase
    {
        public int RuleSetGoPositionDefaultId { get; set; }
        public int RuleSetId { get; set; }
        public EventIds EventId { get; set; }
        public CompetitionType CompetitionType { get; set; }
        public GoType GoType { get; set; }
        public int GoSequenceNumber { get; set; }
        public int Position { get; set; }
        public PositionPlaceType PositionPlaceTypeId { get; set; }
        public int PositionPlaceValue { get; set; }
    }
}
