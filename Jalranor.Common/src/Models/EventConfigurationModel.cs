/*
 * Per-rodeo, per-event settings: purse amounts, fee and deduction figures, go and performance
 * counts, final and bracket switches, and payout options, plus ZensavanId from ZensavanModelBase.
 * It is a plain property bag. No member computes, checks or derives anything, so every rule about
 * how these values combine lives in the code that reads them.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class EventConfigurationModel : ZensavanModelBase
	{
		public int EventConfigurationId { get; set; }
		public int RodeoId { get; set; }
		/// <summary>
		/// Typed as ZensavanEventIds, not the EventIds enum that the rule-set models use for their
		/// EventId.
		/// </summary>
		public ZensavanEventIds EventId { get; set; }
		public int GoCount { get; set; }
		public decimal CommitteePurse { get; set; }
		public decimal SponsorPurse { get; set; }
		public decimal AdditionalCompensation { get; set; }
		public int InitialEntries { get; set; }
		public decimal EntryFee { get; set; }
		public decimal DeductionPercent { get; set; }
		public decimal DayMoneyFee { get; set; }
		public int DayMoneyGoCount { get; set; }
		public int PerfCount { get; set; }
		public decimal CommitteeDayMoneyPurse { get; set; }
		/// <summary>
		/// Nullable, so null (no value given) stays distinct from zero turnouts.
		/// </summary>
		public int? NoFeeTurnouts { get; set; }
		public bool InProgress { get; set; }
		public FinalType FinalsFlag { get; set; }
		public decimal DayMoneyDeduction { get; set; }
		public int DayMoneyPayoutPositions { get; set; }
		public int DecimalPrecision { get; set; }
		public OrderOfFillType OrderOfFill { get; set; }
		public EventStatus EventStatus { get; set; }
		public PayoffAction PayoffActionEnum { get; set; }
		/// <summary>
		/// Kept alongside FinalsFlag; nothing in this class keeps the two in step.
		/// </summary>
		public bool HasFinal { get; set; }
		public bool HasSemiFinal { get; set; }
		public bool HasWildCard { get; set; }
		public int? ShootOutRound { get; set; }
		public decimal ShootOutAmount { get; set; }
		public bool UseStockBackNumber { get; set; }
		public bool BackToBack { get; set; }
		public bool UseBrackets { get; set; }
		public int LongGoBrackets { get; set; }
		public int SemiBrackets { get; set; }
		public int FinalsBrackets { get; set; }
		public decimal FinalsPayoutFactor { get; set; }
		public decimal FinalsAmount { get; set; }
		public int JudgesSets { get; set; }
		public bool HasAverage { get; set; }
		public bool AverageIncludesShortGos { get; set; }
		public int? AveragePlacesOverride { get; set; }
		public bool GroundMoneyIncludedInChampionshipPoints { get; set; }
		public bool NoRideDeferredPayout { get; set; }
	}
}
