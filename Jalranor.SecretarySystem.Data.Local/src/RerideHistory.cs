/*
 * Maps one reride event on an EventEntry: the stock used, its positions, the reride and turnout
 * codes, the time and the scores. CopyFrom moves these values between instances. OriginalStockId
 * is kept beside StockId so the row holds both.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class RerideHistory
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int RerideHistoryId { get; set; }

      public int EventEntryId { get; set; }
      [ForeignKey("EventEntryId")]
      public virtual EventEntry EventEntry { get; set; }

      public int StockId { get; set; }
      [ForeignKey("StockId")]
      public virtual Stock Stock { get; set; }

      public int GoPosition { get; set; }
      public int CompetitionPosition { get; set; }
      public RerideCodeIds RerideCodeId { get; set; }
      public DateTime? RerideTime { get; set; }
      public TurnoutCodeIds? TurnoutCodeId { get; set; }
      public int RandomNumber { get; set; }
      /// <summary>
      /// The four score parts and the total are nullable, so a row can record a reride before any
      /// score exists.
      /// </summary>
      public decimal? LeftStock { get; set; }
      public decimal? RightStock { get; set; }
      public decimal? LeftRide { get; set; }
      public decimal? RightRide { get; set; }
      public decimal? TotalScore { get; set; }
      public int OriginalStockId { get; set; }
      [System.ComponentModel.DefaultValue("false")]
      public bool WasDeclined { get; set; }

      /// <summary>
      /// Copies every scalar except RerideHistoryId and leaves the EventEntry and Stock navigations
      /// unchanged. This row keeps its own key while it takes the source's EventEntryId and
      /// StockId.
      /// </summary>
      public void CopyFrom(RerideHistory item)
      {
         StockId = item.StockId;
         GoPosition = item.GoPosition;
         CompetitionPosition = item.CompetitionPosition;
         RerideCodeId = item.RerideCodeId;
         RerideTime = item.RerideTime;
         RandomNumber = item.RandomNumber;
         EventEntryId = item.EventEntryId;
         TurnoutCodeId = item.TurnoutCodeId;
         WasDeclined = item.WasDeclined;
         LeftStock = item.LeftStock;
         RightStock = item.RightStock;
         LeftRide = item.LeftRide;
         RightRide = item.RightRide;
         OriginalStockId = item.OriginalStockId;
         TotalScore = item.TotalScore;
      }
   }
}
