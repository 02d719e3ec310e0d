/*
 * Holds one event's fee and purse figures, and the + operator combines two of them into a new
 * object without changing either operand. Values that build up per part are added: entry fees,
 * adjustments and their counts, unclaimed day money and initial entries. The purse inputs,
 * per-entry fee, deduction percent and sponsor purse come from the left operand only. The totals
 * are then recomputed from the result's own values instead of being summed.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class EventFeeDetailModel
    {
        public EventIds EventId { get; set; }
        public int EntryCount { get; set; }
        public decimal EntryFees { get; set; }
        public decimal FeeAdjustments { get; set; }
        public int FeeAdjustmentCount { get; set; }
        public decimal PerEntryFee { get; set; }
        public decimal PurseMoney { get; set; }
        public decimal CompMoney { get; set; }
        public decimal TotalPurse { get; set; }
        public decimal Percent { get; set; }
        public decimal TotalLessPercent { get; set; }
        public decimal UnclaimedDayMoney { get; set; }
        public decimal SponsorPurse { get; set; }
        public decimal TotalPurseFees { get; set; }
        public decimal TotalEntryFees { get; set; }
        /// <summary>
        /// Only code in this assembly can set this. It is a whole-number percent, divided by 100 in
        /// the + operator.
        /// </summary>
        public decimal DeductionPercent { get; internal set; }
        public int InitialEntries { get; set; }
        public decimal TotalGoPrize { get; set; }

        /// <summary>
        /// Both operands must be non-null, because each one is dereferenced. Derived totals are
        /// computed in dependency order: TotalPurse, then TotalPurseFees, Percent,
        /// TotalLessPercent, and finally the two grand totals. Example: PurseMoney 1000, CompMoney
        /// 0, EntryFees 500+300, FeeAdjustments 100, DeductionPercent 10, SponsorPurse 200 and
        /// UnclaimedDayMoney 50 give TotalPurseFees 1700, Percent 170, TotalLessPercent 1530,
        /// TotalCalculatedPurse 1730 and TotalGoPrize 1780.
        /// </summary>
        public static EventFeeDetailModel operator +(EventFeeDetailModel LEFT, EventFeeDetailModel RIGHT)
        {
            EventFeeDetailModel result = new EventFeeDetailModel();

            result.EventId = LEFT.EventId;
            result.EntryFees = LEFT.EntryFees + RIGHT.EntryFees;
            result.TotalEntryFees = LEFT.TotalEntryFees + RIGHT.TotalEntryFees;
            result.EntryCount = LEFT.EntryCount + RIGHT.EntryCount;
            result.FeeAdjustments = LEFT.FeeAdjustments + RIGHT.FeeAdjustments;
            result.FeeAdjustmentCount = LEFT.FeeAdjustmentCount + RIGHT.FeeAdjustmentCount;
            result.PerEntryFee = LEFT.PerEntryFee;
            result.PurseMoney = LEFT.PurseMoney;
            result.CompMoney = LEFT.CompMoney;
            result.TotalPurse = result.PurseMoney + result.CompMoney;
            result.DeductionPercent = LEFT.DeductionPercent;
            result.TotalPurseFees = result.TotalPurse + result.EntryFees - result.FeeAdjustments;
            result.Percent = (result.DeductionPercent * result.TotalPurseFees) / 100;
            result.TotalLessPercent = result.TotalPurseFees - result.Percent;
            result.UnclaimedDayMoney = LEFT.UnclaimedDayMoney + RIGHT.UnclaimedDayMoney;
            result.SponsorPurse = LEFT.SponsorPurse;
            result.TotalCalculatedPurse = result.TotalLessPercent + result.SponsorPurse;
            result.TotalGoPrize = result.TotalLessPercent + result.UnclaimedDayMoney + result.SponsorPurse;
            result.InitialEntries = LEFT.InitialEntries + RIGHT.InitialEntries;

            return result;
        }

        /// <summary>
        /// This is a public field, not a property, so code that reads only properties will not see
        /// it. The + operator recomputes it rather than copying it from either operand.
        /// </summary>
        public decimal TotalCalculatedPurse;
    }
}
