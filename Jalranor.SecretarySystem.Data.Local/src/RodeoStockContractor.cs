/*
 * Links a contractor to one rodeo with a contractor type. It keeps its own Name and Initials
 * beside the linked Contractor, so the rodeo's copy can differ from the master record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class RodeoStockContractor : ZensavanEntityBase
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int RodeoStockContractorId { get; set; }

      public int RodeoId { get; set; }
      [ForeignKey("RodeoId")]
      public Rodeo Rodeo { get; set; }

      public int ContractorId { get; set; }
      [ForeignKey("ContractorId")]
      public Contractor Contractor { get; set; }
      public StockContractorTypeIds ContractorTypeId { get; set; }

      [StringLength(100)]
      public string Name { get; set; }
      [StringLength(10)]
      public string Initials { get; set; } 
   }
}
