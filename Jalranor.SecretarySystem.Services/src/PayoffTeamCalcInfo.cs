/*
 * Working record for one team during a payoff calculation. It pairs the Team with its member ids,
 * entries and rides, the counts of turnouts, unset ride codes and scheduled rerides,
 * SummaryScoreEach, and its last entry go position.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services
{
	public class PayoffTeamCalcInfo
	{
		public Team Team { get; set; }
		public List<int> MemberIds { get; set; }
		public bool AllMembersEnteredInAllCalcedGos { get; set; }
		public List<EventEntry> EventEntries { get; set; }
		public List<RideResult> Rides { get; set; }
		public int TurnoutCount { get; set; }
		public int NotSetRideCodeCount { get; set; }
		public int ScheduledRerideCount { get; set; }
		public bool CompetedInGo { get; set; }
		public decimal SummaryScoreEach { get; set; }
		public bool UseTimeInsteadOfScore { get; set; }
		public int LastEntryGoPosition { get; set; }
	}
}
