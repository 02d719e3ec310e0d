/*
 * One contract personnel slot of a rodeo: its type, a nullable member filling it, and a sequence
 * number.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ContractPersonnelModel : ZensavanModelBase
    {
        public long ArchiveContractPersonnelId { get; set; }

        public int RodeoId { get; set; }
        public int ContractPersonnelId { get; set; }
        public ContractPersonnelTypeIds ContractPersonnelTypeId { get; set; }
        public int? MemberId { get; set; }
        public int SequenceNumber { get; set; }
    }
}
