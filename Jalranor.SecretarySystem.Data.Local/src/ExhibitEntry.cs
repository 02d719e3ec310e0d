/*
 * Maps a stock animal shown at a rodeo under an ExhibitNumber, optionally tied to one competition
 * event. Unlike most of the entities here, it does not derive from ZensavanEntityBase.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class ExhibitEntry
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int ExhibitEntryId { get; set; }

      public int RodeoId { get; set; }
      [ForeignKey("RodeoId")]
      public Rodeo Rodeo { get; set; }

      /// <summary>
      /// DatabaseGeneratedOption.None means the application supplies this value; the database does
      /// not generate it.
      /// </summary>
      [DatabaseGenerated(DatabaseGeneratedOption.None)]
      [Column("CompetitionEventId")]
      public int? CompetitionEventId { get; set; }
      [ForeignKey("CompetitionEventId")]
      public CompetitionEvent CompetitionEvent { get; set; }

      [DatabaseGenerated(DatabaseGeneratedOption.None)]
      [Column("StockId")]
      public int StockId { get; set; }
      [ForeignKey("StockId")]
      public Stock Stock { get; set; }

      public int ExhibitNumber { get; set; }

      public ExhibitEntry()
      {
      }
   }
}
