/*
 * Represents a stock contractor within a rodeo, with values derived from its contractor type,
 * member number and legacy id. FromEntity maps a stored Contractor entity to a new model, and
 * ShallowCopy duplicates an existing model.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models {
  public class ContractorModel {
    public int RodeoId { get; set; }
    public int ContractorId { get; set; }
    public string Name { get; set; }
    public string Initials { get; set; }
    public string City { get; set; }
    public StateIds StateId { get; set; }
    public int LegacyContractorID { get; set; }
    public int? MemberNumber { set; get; }
    public StockContractorTypeIds ContractorType { get; set; }
    public bool IsContractorOfRecord => this.ContractorType == StockContractorTypeIds.Primary;
    public int StockCount { get; set; }
    public bool IsOnZensavanRodeo { get; set; }
    /// <summary>
    /// Gives "TE Only" when there is a member number and the legacy id is zero or less, otherwise
    /// "All". For example, a member number with legacy id 12 gives "All".
    /// </summary>
    public string ContractorEvents => (this.MemberNumber != null && this.LegacyContractorID <= 0) ? "TE Only" : "All";

    public ContractorModel ShallowCopy() {
      // MemberwiseClone copies field values, so the copy and the original refer to the same string
      // instances.
      return (ContractorModel)this.MemberwiseClone();
    }

    public static ContractorModel FromEntity(Contractor contractor) {
      // A null entity maps to a null model rather than an empty one.
      if (contractor == null)
        return null;


      // Only identity, name, location and member fields are mapped. RodeoId, ContractorType,
      // StockCount and IsOnZensavanRodeo keep their type defaults and must be set afterwards if
      // needed.
      return new ContractorModel {
        ContractorId = contractor.ContractorId,
        Name = contractor.Name,
        Initials = contractor.Initials,
        City = contractor.City,
        StateId = contractor.StateId,
        LegacyContractorID = contractor.LegacyContractorId,
        MemberNumber = contractor.MemberNumber
      };
    }
  }
}
