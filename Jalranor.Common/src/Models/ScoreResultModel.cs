namespace Jalranor.Common.Models
{
	/// <summary>
	/// The result of uploading a score (sent from the syncing app to the server)
	/// </summary>
	public class ScoreResultModel
	{
		/// <summary>
		/// A public field rather than a property, so serializers that handle only properties will
		/// skip it.
		/// </summary>
		public bool IsRideResult;

		/// <summary>
		/// Server id, null when the upload created no ride result.
		/// </summary>
		public int? RideResultId { get; set; }
		
		/// <summary>
		/// This is the local database local_ride_result_id
		/// </summary>
		public int LocalRideResultId { get; set; }

		/// <summary>
		/// Whether the score was successfully uploaded
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Any message: warning, info, error etc
		/// </summary>
		public string Message { get; set; }
	}

	/// <summary>
	/// Batch result of a score upload; RecordsProcessed may differ from the count of per score
	/// results.
	/// </summary>
	public class RodeoScoreResultModel
	{
		public int RecordsProcessed { get; set; }

		public System.Collections.Generic.IEnumerable<ScoreResultModel> RodeoScores { get; set; }
	}
}
