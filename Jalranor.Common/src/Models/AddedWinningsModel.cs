/*
 * One added-winnings amount in a rodeo, typed by AddedWinningsType, with a nullable event and
 * member so either may be left unset.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class AddedWinningsModel : ZensavanModelBase
    {
        public long ArchiveAddedWinningsId { get; set; }
        public int RodeoId { get; set; }
        public int AddedWinningsId { get; set; }
        public AddedWinningsType AddedWinningsTypeId { get; set; }
        public EventIds? EventId { get; set; }
        public int? MemberId { get; set; }
        public decimal Amount { get; set; }
    }
}
