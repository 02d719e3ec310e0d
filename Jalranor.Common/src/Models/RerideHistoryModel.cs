/*
 * One reride history row for an event entry. It keeps both the stock used and OriginalStockId,
 * each with its identifier string, plus optional judge marks and total score, with ZensavanId from
 * ZensavanModelBase.
 */
using System;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RerideHistoryModel : ZensavanModelBase
	{
        public long ArchiveRerideHistoryId { get; set; }
        public int RodeoId { get; set; }
        public int RerideHistoryId { get; set; }
        public int EventEntryId { get; set; }
        public int StockId { get; set; }
        public int GoPosition { get; set; }
        public int CompetitionPosition { get; set; }
        public RerideCodeIds RerideCodeId { get; set; }
        public DateTime? RerideTime { get; set; }
        public TurnoutCodeIds? TurnoutCodeId { get; set; }
        public int RandomNumber { get; set; }
        /// <summary>
        /// The marks and total are nullable here, unlike the non-nullable ones on RideResultModel,
        /// so a missing score stays null rather than zero.
        /// </summary>
        public decimal? LeftStock { get; set; }
        public decimal? RightStock { get; set; }
        public decimal? LeftRide { get; set; }
        public decimal? RightRide { get; set; }
        public decimal? TotalScore { get; set; }
        public int OriginalStockId { get; set; }
        public bool WasDeclined { get; set; }

		
		public string StockIdentifier { get; set; }
		public string OriginalStockIdentifier { get; set; }
	}
}
