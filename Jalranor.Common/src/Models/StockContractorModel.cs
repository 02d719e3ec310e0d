/*
 * A stock contractor group: nullable ids for the address book, contacts, ErpId record, legacy
 * number and notebook, plus name, tax id, abbreviation, city and a StateIds state.
 */
using System;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class StockContractorModel : ZensavanModelBase
    {
        /// <summary>
        /// RodeoContractor is created here, so a new instance has it set unless a caller later
        /// replaces it with null.
        /// </summary>
        public StockContractorModel()
        {
            RodeoContractor = new RodeoContractorModel();
        }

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

        /// <summary>
        /// Enum
        /// </summary>
        public StateIds State { get; set; }
        public RodeoContractorModel RodeoContractor { get; set; }
    }
}
