namespace Jalranor.Common.Models
{
	/// <summary>
	/// Combination of the Score and the RideResult or EventEntry/RerideHistory information.
	/// Shows the "score" a contestant has been given.
	/// </summary>
	public class RodeoScoreModel
	{
		public int LocalSyncId { get; set; }
		public int RodeoId { get; set; }
		public int CompetitionEventId { get; set; }
		public string ContestantName { get; set; }
		public string StockName { get; set; }
		public string ContractorName { get; set; }
		public string TotalScore { get; set; }
		public int? Place { get; set; }
		public decimal? TotalMoney { get; set; }
		public string TotalTime { get; set; }
		public decimal? AggregateMoney { get; set; }
		public int ContestantId { get; set; }
		/// <summary>
		/// True when built from a ride result, false when built from an event entry or reride
		/// history.
		/// </summary>
		public bool IsRideResult { get; set; }
		public int? BackNumber { get; set; }
	}
}
