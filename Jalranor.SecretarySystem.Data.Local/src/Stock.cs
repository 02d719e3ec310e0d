using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   /// <summary>
   /// Animal that can be drawn for events and is owned by an optional contractor.
   /// </summary>
   [Serializable]
   public class Stock : ZensavanEntityBase
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int StockId { get; set; }

      [StringLength(50)]
      public string Name { get; set; }

      [StringLength(10)]
      public string Brand { get; set; }

      public EventIds EventId { get; set; }

      public DeliveryType DeliveryType { get; set; }

      public int? ContractorId { get; set; }
      [ForeignKey("ContractorId")]
      public virtual Contractor Contractor { get; set; }

      public AnimalTypeIds AnimalTypeId { get; set; }

      /// <summary>
      /// This is a property that the judge uses to identify the bull
      /// whereas StockId is how the system identifies it.  When stock rolls it can change a lot.
      /// The rodeo has to pick this.
      /// </summary>
      public string StockIdentifier { get; set; }

      /// <summary>
      /// if this is false, it cannot be assigned to a rodeo stock 
      /// </summary>
      public bool Active { get; set; }

      /// <summary>
      /// We provide a way to easily copy, used by the UI binding to stock
      /// because it doesn't want to know about the database context.
      /// </summary>
      public Stock ShallowCopy()
      {
         return (Stock)MemberwiseClone();
      }
   }
}
