/*
 * Carries a scoring request for one rodeo (events, a go-round limit, optional competition events,
 * and changed or removed ids) together with its Success flag and Messages in the same object.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RealTimeScoringRequestModel
	{
		public int RodeoId { get; set; }
		public List<EventIds> EventIds { get; set; }
		public int? ThruGoRound { get; set; }
		public List<int> CompetitionEventIds { get; set; }
		/// <summary>
		/// Neither constructor sets the changed and removed id lists, so they stay null until
		/// assigned.
		/// </summary>
		public List<int> ChangedEventEntryIds { get; set; }
		public List<int> ChangedRideResultIds { get; set; }
		public List<int> RemovedRideResultIds { get; set; }
		public bool Success { get; set; }
		public List<string> Messages { get; set; }
		/// <summary>
		/// There is no parameterless constructor, so callers must pick one of these two; this one
		/// leaves CompetitionEventIds null.
		/// </summary>
		public RealTimeScoringRequestModel(int rodeoId, List<EventIds> eventIds, int? thruGoRound)
		{
			this.RodeoId = rodeoId;
			this.EventIds = eventIds;
			this.ThruGoRound = thruGoRound;
			this.CompetitionEventIds = null;
		}

		public RealTimeScoringRequestModel(int rodeoId, List<EventIds> eventIds, int? thruGoRound, List<int> competitionEventIds)
		{
			this.RodeoId = rodeoId;
			this.EventIds = eventIds;
			this.ThruGoRound = thruGoRound;
			this.CompetitionEventIds = competitionEventIds;
		}
	}
}
