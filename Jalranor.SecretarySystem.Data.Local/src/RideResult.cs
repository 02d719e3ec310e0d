/*
 * Maps one scored or timed ride or run, with its member, stock, codes, left and right score parts,
 * money, penalties and standing results. The computed properties read through the Member and
 * CompetitionEvent navigations and fall back to 0, null or Unknown when those are not loaded.
 * QualifedRide, HasRide and HasCompeted classify a result from its times, scores and ride code.
 * The two CopyFrom overloads copy values onto an existing row, one from another entity and one
 * from a RideResultModel; they differ in whether the key is copied and in how totals and names are
 * set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class RideResult
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int RideResultId { get; set; }

      public int RodeoId { get; set; }
      [ForeignKey("RodeoId")]
      public Rodeo Rodeo { get; set; }

      /// <summary>
      /// Returns 0 when Member is not loaded, whereas ZensavanId returns null for the same case.
      /// </summary>
      public int ZensavanPersonId
      {
         get
         {
            int memberZensavanPersonId = 0;

            if (Member != null)
            {
               memberZensavanPersonId = Member.ZensavanPersonId;
            }

            return memberZensavanPersonId;
         }
      }

      /// <summary>
      /// Gives EventIds.Unknown when CompetitionEvent is not loaded.
      /// </summary>
      public EventIds EventId
      {
         get
         {
            EventIds eventId = EventIds.Unknown;

            if (CompetitionEvent != null)
               eventId = CompetitionEvent.EventId;

            return eventId;
         }
      }

      /// <summary>
      /// Gives 0 when CompetitionEvent is not loaded, so callers cannot tell that case from a real
      /// go 0.
      /// </summary>
      public int GoNumber
      {
         get
         {
            int goNumber = 0;

            if (CompetitionEvent != null)
               goNumber = CompetitionEvent.GoNumber;

            return goNumber;
         }
      }

      /// <summary>
      /// This navigation is not virtual, so EventId and GoNumber see it only when it is included in
      /// the query or set in code.
      /// </summary>
      public int? CompetitionEventId { get; set; }
      [ForeignKey("CompetitionEventId")]
      public CompetitionEvent CompetitionEvent { get; set; }

      public int? EventEntryId { get; set; }
      [ForeignKey("EventEntryId")]
      public virtual EventEntry EventEntry { get; set; }

      public virtual Member Member { get; set; }
      /// <summary>
      /// Not nullable here, while EventEntry.MemberId is nullable, so every ride result must have a
      /// member.
      /// </summary>
      [ForeignKey("Member")]
      public int MemberId { get; set; }

      /// <summary>
      /// Nullable form of ZensavanPersonId, so that callers can tell "not loaded" apart from a real id.
      /// </summary>
      public int? ZensavanId
      {
         get
         {
            int? memberZensavanId = null;

            if (Member != null)
            {
               memberZensavanId = Member.ZensavanPersonId;
            }

            return memberZensavanId;
         }
      }

      public int? StockId { get; set; }
      [ForeignKey("StockId")]
      public virtual Stock Stock { get; set; }

      public int GoPosition { get; set; }
      public int CompetitionPosition { get; set; }

      public int JudgesSheetNumber { get; set; }

      public DateTime? RideTimestamp { get; set; }

      public RideCodeIds? RideCodeId { get; set; }
      [ForeignKey("RideCodeId")]
      public virtual RideCode RideCode { get; set; }

      public RerideCodeIds? RerideCodeId { get; set; }
      [ForeignKey("RerideCodeId")]
      public virtual RerideCode RerideCode { get; set; }

      /// <summary>
      /// LeftTotal and RightTotal are stored, not computed. The DoesLeftTotalMatch and
      /// DoesRightTotalMatch properties below check them against their parts.
      /// </summary>
      public decimal LeftRide { get; set; }
      public decimal RightRide { get; set; }
      public decimal LeftStock { get; set; }
      public decimal RightStock { get; set; }
      public decimal LeftTotal { get; set; }
      public decimal RightTotal { get; set; }
      public decimal TotalScore { get; set; }
      public int? Place { get; set; }
      public decimal? PayoffMoney { get; set; }
      public decimal? GroundMoney { get; set; }
      public decimal? DayMoney { get; set; }
      public decimal? RideElapseTime { get; set; }
      public bool? BarrierPenalty { get; set; }
      public bool? JerkDownPenalty { get; set; }
      public bool? FieldPenalty { get; set; }
      public decimal? TotalTime { get; set; }
      /// <summary>
      /// The entry's place, ranking value and tie count in its standing group, written when the
      /// rodeo event standings are calculated.
      /// </summary>
      public int? StandingPlace { get; set; }
      public decimal? StandingPointScore { get; set; }
      public int? StandingTies { get; set; }

      [NotMapped]
      public bool DoesRightTotalMatch
      {
         // An exact decimal comparison with no tolerance: RightRide 21.5 plus RightStock 20
         // matches only a RightTotal of exactly 41.5.
         get { return RightRide + RightStock == RightTotal; }
      }

      [NotMapped]
      public bool DoesLeftTotalMatch
      {
         get { return (LeftRide + LeftStock) == LeftTotal; }
      }

      /// <summary>
      /// NotMapped: this value is not stored and stays null unless code sets it on the loaded
      /// object.
      /// </summary>
      [NotMapped]
      public decimal? TopTime { get; set; }
      [NotMapped]
      public decimal? AverageTime { get; set; }

      public int? BarrelPenaltyCount { get; set; }

      /// <summary>
      /// The stock and contractor names are stored as text on the result, so they remain readable
      /// without loading Stock.
      /// </summary>
      [StringLength(50)]
      public string StockName { get; set; }

      [StringLength(100)]
      public string ContractorName { get; set; }

      [StringLength(100)]
      public string RideComments { get; set; }

      /// <summary>
      /// True when TotalTime is above 0 or TotalScore is above 0. For example, TotalTime null with
      /// TotalScore 78 gives true, and TotalTime 0 with TotalScore 0 gives false.
      /// </summary>
      public bool QualifedRide()
      {
         var qualifedRide = false;

         if (TotalTime != null && TotalTime > 0)
         {
            qualifedRide = true;
         }
         if (TotalScore > 0)
         {
            qualifedRide = true;
         }

         return qualifedRide;
      }

      /// <summary>
      /// Looser than QualifedRide: any non-null TotalTime counts, so TotalTime 0 with TotalScore 0
      /// gives true here but false from QualifedRide.
      /// </summary>
      public bool HasRide()
      {
         var hasRide = false;

         if (TotalTime != null)
         {
            hasRide = true;
         }
         if (TotalScore > 0)
         {
            hasRide = true;
         }

         return hasRide;
      }

      /// <summary>
      /// False only for the five listed codes. A null RideCodeId is unequal to all of them, so it
      /// counts as competed.
      /// </summary>
      public bool HasCompeted()
      {
         return RideCodeId != RideCodeIds.NoScoreNoMoney && RideCodeId != RideCodeIds.NoScoreNoTimeMoneyCounts && RideCodeId != RideCodeIds.Unknown && RideCodeId != RideCodeIds.ElectedToNotShow && RideCodeId != RideCodeIds.Scratched;
      }

      /// <summary>
      /// Copies all values from the parameter to this object.  This does not set or modify any references, only hard data
      /// such as string, int, etc.
      /// </summary>
      public void CopyFrom(RideResult item)
      {
         // This overload does not copy RideResultId, so the target keeps its own key. LeftTotal
         // and RightTotal are copied as stored rather than recomputed.
         RodeoId = item.RodeoId;
         EventEntryId = item.EventEntryId;
         CompetitionEventId = item.CompetitionEventId;
         MemberId = item.MemberId;
         StockId = item.StockId;
         GoPosition = item.GoPosition;
         CompetitionPosition = item.CompetitionPosition;
         // The timestamp is set to the current local time rather than copied, so every copy is
         // stamped at the moment of copying.
         RideTimestamp = DateTime.Now;
         RideCodeId = item.RideCodeId;
         RerideCodeId = item.RerideCodeId;
         JudgesSheetNumber = item.JudgesSheetNumber;
         DayMoney = item.DayMoney;
         GroundMoney = item.GroundMoney;
         PayoffMoney = item.PayoffMoney;
         Place = item.Place;
         LeftRide = item.LeftRide;
         LeftStock = item.LeftStock;
         LeftTotal = item.LeftTotal;
         RightRide = item.RightRide;
         RightStock = item.RightStock;
         RightTotal = item.RightTotal;
         TotalScore = item.TotalScore;
         RideElapseTime = item.RideElapseTime;
         TotalTime = item.TotalTime;
         BarrelPenaltyCount = item.BarrelPenaltyCount;
         FieldPenalty = item.FieldPenalty;
         BarrierPenalty = item.BarrierPenalty;
         JerkDownPenalty = item.JerkDownPenalty;
         // The names come from the source's Stock navigation, not from its StockName or
         // ContractorName. If the source's Stock is not loaded, both names become null even when
         // the source holds them as text.
         StockName = item.Stock != null ? item.Stock.Name : null;
         ContractorName = item.Stock != null && item.Stock.Contractor != null ? item.Stock.Contractor.Name : null;
         RideComments = item.RideComments;
      }

      /// <summary>
      /// Copies all values from the parameter to this object.  This does not set or modify any references, only hard data
      /// such as string, int, etc.
      /// </summary>
      public void CopyFrom(RideResultModel item)
      {
         RodeoId = item.RodeoId;
         // Unlike the entity overload, this copies the model's RideResultId, so the target takes
         // on the model's key.
         RideResultId = item.RideResultId;
         EventEntryId = item.EventEntryId;
         CompetitionEventId = item.CompetitionEventId;
         MemberId = item.MemberId;
         StockId = item.StockId;
         GoPosition = item.GoPosition;
         CompetitionPosition = item.CompetitionPosition;
         RideTimestamp = DateTime.Now;
         RideCodeId = item.RideCodeId;
         RerideCodeId = item.RerideCodeId;
         JudgesSheetNumber = item.JudgesSheetNumber;
         DayMoney = item.DayMoney;
         GroundMoney = item.GroundMoney;
         PayoffMoney = item.PayoffMoney;
         Place = item.Place;
         LeftRide = item.LeftRide;
         LeftStock = item.LeftStock;
         // The totals are recomputed from their parts instead of copied, so DoesLeftTotalMatch and
         // DoesRightTotalMatch are true right after this copy. For example, LeftRide 20 and
         // LeftStock 21 give LeftTotal 41.
         LeftTotal = item.LeftRide + item.LeftStock;
         RightRide = item.RightRide;
         RightStock = item.RightStock;
         RightTotal = item.RightRide + item.RightStock;
         TotalScore = item.TotalScore;
         RideElapseTime = item.RideElapseTime;
         TotalTime = item.TotalTime;
         BarrelPenaltyCount = item.BarrelPenaltyCount;
         FieldPenalty = item.FieldPenalty;
         BarrierPenalty = item.BarrierPenalty;
         JerkDownPenalty = item.JerkDownPenalty;
         // Here the names come straight from the model's strings, since the model has no Stock
         // navigation to read.
         StockName = item.StockName;
         ContractorName = item.ContractorName;
         RideComments = item.RideComments;
      }
   }
}
