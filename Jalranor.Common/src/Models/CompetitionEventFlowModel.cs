/*
 * Links a competition event to a competition flow, with an entry count and a child type.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CompetitionEventFlowModel : ZensavanModelBase
    {
        public int CompetitionEventFlowId { get; set; }
        public int CompetitionFlowId { get; set; }
        public int CompetitionEventId { get; set; }
        public int Entries { get; set; }
        public EventFlowChildType ChildType { get; set; }
    }
}
