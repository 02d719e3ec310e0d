/*
 * Maps one recorded trade within a rodeo between a source and a destination. Each side can have a
 * competition event and a member, all nullable. The numbered pairs of positions, turnout codes and
 * stock store the two swapped sets of values. Through UndoTradeHistoryId a row can point to
 * another TradeHistory row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class TradeHistory
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int TradeHistoryId { get; set; }

      public int RodeoId { get; set; }
      [ForeignKey("RodeoId")]
      public Rodeo Rodeo { get; set; }

      public int? SourceCompetitionEventId { get; set; }
      [ForeignKey("SourceCompetitionEventId")]
      public CompetitionEvent SourceCompetitionEvent { get; set; }

      public int? DestinationCompetitionEventId { get; set; }
      [ForeignKey("DestinationCompetitionEventId")]
      public CompetitionEvent DestinationCompetitionEvent { get; set; }

      public int? SourceMemberId { get; set; }
      [ForeignKey("SourceMemberId")]
      public Member SourceMember { get; set; }

      public int? DestinationMemberId { get; set; }
      [ForeignKey("DestinationMemberId")]
      public Member DestinationMember { get; set; }

      /// <summary>
      /// The numbered pairs must stay in step: GoPosition1, CompetitionPosition1, TurnoutId1 and
      /// StockId1 describe one set, and the 2 fields the other.
      /// </summary>
      public int GoPosition1 { get; set; }
      public int GoPosition2 { get; set; }

      public int CompetitionPosition1 { get; set; }
      public int CompetitionPosition2 { get; set; }

      public TurnoutCodeIds? TurnoutId1 { get; set; }
      public TurnoutCodeIds? TurnoutId2 { get; set; }

      public int? StockId1 { get; set; }
      [ForeignKey("StockId1")]
      public Stock Stock1 { get; set; }

      public int? StockId2 { get; set; }
      [ForeignKey("StockId2")]
      public Stock Stock2 { get; set; }

      public DateTime? TradeTime { get; set; }

      /// <summary>
      /// A self-reference to another row in the same table; null when no other trade is linked.
      /// </summary>
      public int? UndoTradeHistoryId { get; set; }
      [ForeignKey("UndoTradeHistoryId")]
      public TradeHistory UndoTradeHistory { get; set; }

      [StringLength(150)]
      public string Description { get; set; }

      /// <summary>
      /// Stored as a plain id with no navigation property or foreign key attribute, so nothing
      /// links it to a Team row.
      /// </summary>
      public int? TeamId { get; set; }
   }

}
