/*
 * Per-event bag of day-money state: the purse, the unclaimed amount, eligible entries with and
 * without rides, the count of teams with a ride, and the resulting payouts.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services
{
	public class DayMoneyInfo
	{
		/// <summary>
		/// Only the payout and eligibility lists start empty; CompetitionEventIds and AllRides stay
		/// null until assigned, so check them before enumerating.
		/// </summary>
		public DayMoneyInfo()
		{
			DayMoneyPayouts = new List<DayMoneyPayoffModel>();
			EligibleEventEntryWithoutRide = new List<EventEntry>();
			EligibleMemberIdsWithRide = new List<int>();
		}

		public EventIds EventId { get; set; }
		public List<int> CompetitionEventIds { get; set; }
		public List<RideResult> AllRides { get; set; }
		
		public bool UnclaimedGoesInTotal { get; set; }
		public bool UnclaimedGoesInAverage { get; set; }
		public decimal Purse { get; set; }
		public decimal UnclaimedAmount { get; set; }
		public List<EventEntry> EligibleEventEntryWithoutRide { get; set; }
		public List<int> EligibleMemberIdsWithRide { get; set; }
		public int TeamsWithRideCount { get; set; }
		public bool DayMoneyIsUnclaimed { get; set; }
		public bool AllRidersHaveGone { get; set; }
		public List<DayMoneyPayoffModel> DayMoneyPayouts { get; set; }
	}
}
