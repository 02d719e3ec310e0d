using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   /// <summary>
   /// Stock contractor, also called on to supply animals for a rodeo through RodeoStockContractor.
   /// </summary>
   [Serializable]
   public class Contractor : ZensavanEntityBase
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int ContractorId { get; set; }
      public string Name { get; set; }

      [StringLength(10)] 
      public string Initials { get; set; }
      public string City { get; set; }
      public StateIds StateId { get; set; }
      public int LegacyContractorId { get; set; }
      public int? MemberNumber { get; set; }


      /// <summary>
      /// We provide a way to easily copy, used by the UI binding to contractor
      /// because it doesn't want to know about the database context.
      /// </summary>
      public Contractor ShallowCopy()
      {
         return (Contractor) MemberwiseClone();
      }
   }
}
