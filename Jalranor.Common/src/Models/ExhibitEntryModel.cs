/*
 * One stock entry shown as an exhibit in a rodeo, with an exhibit number and a nullable
 * competition event.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ExhibitEntryModel : ZensavanModelBase
    {
        public long ArchiveExhibitEntryId { get; set; }
        public int RodeoId { get; set; }
        public int ExhibitEntryId { get; set; }
        public int? CompetitionEventId { get; set; }
        public int StockId { get; set; }
        public int ExhibitNumber { get; set; }
    }
}
