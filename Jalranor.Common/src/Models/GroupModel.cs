/*
 * Holds one group record on top of ZensavanModelBase; the nullable ints leave optional references
 * and numbers unset, and RodeoContractor can carry the related contractor model.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class GroupModel : ZensavanModelBase
    {
        public int GroupId { get; set; }
        public int? AddressBookId { get; set; }
        public int? PrimaryContactId { get; set; }
        public int? SecondaryContactId { get; set; }
        public int? ErpId { get; set; }
        public string Name { get; set; }
        public string TaxId { get; set; }
        public int? LegacyNumber { get; set; }
        public string Abbreviation { get; set; }
        public int? NotebookId { get; set; }
        public string City { get; set; }
        public StateIds State { get; set; }
        public RodeoContractorModel RodeoContractor { get; set;}
    }
}
