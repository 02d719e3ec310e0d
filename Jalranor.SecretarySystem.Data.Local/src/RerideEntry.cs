/*
 * Maps a stock animal listed for a rodeo under a RerideNumber, optionally limited to one
 * competition event.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class RerideEntry : ZensavanEntityBase
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int RerideEntryId { get; set; }

      public int RodeoId { get; set; }
      [ForeignKey("RodeoId")]
      public Rodeo Rodeo { get; set; }

      public int? CompetitionEventId { get; set; }
      [ForeignKey("CompetitionEventId")]
      public virtual CompetitionEvent CompetitionEvent { get; set; }

      /// <summary>
      /// Not nullable, unlike the StockId on EventEntry, so every reride entry must name a stock.
      /// </summary>
      public int StockId { get; set; }
      [ForeignKey("StockId")]
      public virtual Stock Stock { get; set; }

      public int RerideNumber { get; set; }
   }
}
