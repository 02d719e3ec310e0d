/*
 * Maps a stock animal entered for one rodeo and event, with a tag number and inspection status. It
 * also keeps its own Name, Brand and DeliveryType beside the linked Stock, so these can differ
 * from the master stock record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class RodeoStock 
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int ID { get; set; }

      public int RodeoId { get; set; }
      [ForeignKey("RodeoId")]
      public Rodeo Rodeo { get; set; }

      public int StockId { get; set; }
      [ForeignKey("StockId")]
      public Stock Stock { get; set; }

      /// <summary>
      /// The key is the EventIds enum value itself, which serves as the foreign key to Event.
      /// </summary>
      public EventIds EventId { get; set; }
      [ForeignKey("EventId")]
      public Event Event { get; set; }

      public int TagNumber { get; set; }
      public StockInspectedStatus InspectedStatus { get; set; }

      [StringLength(50)]
      public string Name { get; set; }

      public string Brand { get; set; }

      public DeliveryType DeliveryType { get; set; }
   }
}
