/*
 * One scored ride or run for an event entry: judge marks, time, penalty flags, place and money
 * amounts, plus stock, contractor and identifier text, with ZensavanId from ZensavanModelBase.
 */
using System;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RideResultModel : ZensavanModelBase
	{
        public long ArchiveRideResultId { get; set; }
        public int RodeoId { get; set; }
        public int RideResultId { get; set; }
        public int EventEntryId { get; set; }
		public int? CompetitionEventId { get; set; }
        public int MemberId { get; set; }
        public int? StockId { get; set; }
        public int GoPosition { get; set; }
        public int CompetitionPosition { get; set; }
        public int JudgesSheetNumber { get; set; }
        public DateTime? RideTimestamp { get; set; }
        public RideCodeIds? RideCodeId { get; set; }
        public string RideComments { get; set; }
        public RerideCodeIds? RerideCodeId { get; set; }
        /// <summary>
        /// The four marks and TotalScore are non-nullable decimals, so an unscored row reads as 0
        /// rather than null.
        /// </summary>
        public decimal LeftRide { get; set; }
        public decimal RightRide { get; set; }
        public decimal LeftStock { get; set; }
        public decimal RightStock { get; set; }
        public decimal? RideElapseTime { get; set; }
        /// <summary>
        /// The penalty fields are nullable bools and a nullable count, so null means the penalty
        /// was not recorded, distinct from false or zero.
        /// </summary>
        public bool? BarrierPenalty { get; set; }
        public bool? JerkDownPenalty { get; set; }
        public bool? FieldPenalty { get; set; }
        public int? BarrelPenaltyCount { get; set; }
        public decimal TotalScore { get; set; }
        public decimal? TotalTime { get; set; }
        public int? Place { get; set; }
        public decimal? PayoffMoney { get; set; }
        public decimal? GroundMoney { get; set; }
        public decimal? DayMoney { get; set; }

		/// <summary>
		/// Text carried beside StockId; nothing here keeps these strings in step with the id.
		/// </summary>
		public string StockName { get; set; }
		public string ContractorName { get; set; }
		public string StockIdentifier { get; set; }
	}
}
