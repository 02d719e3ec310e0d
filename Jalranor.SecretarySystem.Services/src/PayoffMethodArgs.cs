/*
 * Carries the inputs and intermediate lookups for one rodeo's payoff calculation: rule-set
 * configuration, entries, rides, teams, payoff percentages and places, and per-event and per-go
 * result dictionaries. The computed members narrow Entries and Rides to the gos that
 * EventInfoLookup marks as being calculated. An event missing from the lookup falls back to
 * keeping any record whose CompetitionEventId is above 0. Each getter rebuilds its list on every
 * access and gives an empty list instead of null when inputs are missing.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Rodeo = Jalranor.SecretarySystem.Data.Local.Entity.Rodeo;

namespace Jalranor.SecretarySystem.Services
{
	public class PayoffMethodArgs
	{
		public int RodeoId { get; set; }
		
		public bool CalcAverageGroundMoneyWhatIfs { get; set; }
		public bool CalcGoGroundMoneyWhatIfs { get; set; }
		public bool CalcGoDayMoneyWhatIfs { get; set; }
		
		public int? ThruGoRound { get; set; }
		
		//Ruleset
		public int RuleSetId { get; set; }
		public List<EventIds> ChildEventIds { get; set; }
		public List<EventConfiguration> EventConfigs { get; set; }
		public List<TurnoutCode> TurnoutCodes { get; set; }
		public List<TurnoutCodeIds> TurnoutCodeIdsLeaveIn { get; set; }

		public List<EventEntry> Entries { get; set; }
		public List<EventFeeConfiguration> EventFeeConfigs { get; set; }
		public List<RideResult> Rides { get; set; }
		public List<AggregateData> AggregateDatas { get; set; }
		public List<CompetitionEvent> CompetitionEvents { get; set; }
		public List<int> CompetitionEventIds { get; set; }
		public List<int> ShortGoCompetitionEventIds { get; set; }
		
		public List<int> TeamIds { get; set; }
		public List<Team> Teams { get; set; }
		
		public List<TeamMember> TeamMembers { get; set; }
		
		public Dictionary<EventIds, PayoffMethodEventInfo> EventInfoLookup { get; set; }

		public List<RodeoTypePayoffMaster> RuleSetPayoffMasters { get; set; }
		public List<RuleSetPayoffMasterOverride> RuleSetPayoffMasterOverrides { get; set; }
		public List<RuleSetPayoffPercentage> RuleSetPayoffPercentages { get; set; }
		public List<RuleSetPayoffPercentageOverride> RuleSetPayoffPercentageOverrides { get; set; }
		public List<RuleSetPayoffPlaces> RuleSetPayoffPlaces { get; set; }
		public List<RuleSetPayoffPlacesOverride> RuleSetPayoffPlacesOverrides { get; set; }
		
		public List<RulesetPayoffOverride> PayoffOverrides { get; set; }

		public Dictionary<CompetitionEvent, DayMoneyInfo> DayMoneyLookup { get; set; }


		public Dictionary<CompetitionEvent, List<EventFeeConfiguration>> FeeConfigurationsLookup { get; set; }
		public Dictionary<EventIds, decimal> TotalPurseLookup { get; set; }

		public Dictionary<EventIds, decimal> FinalsPayoffsLookup { get; set; }

		/// <summary>
		/// Keyed by list reference: List&lt;T&gt; does not override equality, so a lookup only hits
		/// with the exact same list instance, not a list with equal contents.
		/// </summary>
		public Dictionary<List<CompetitionEvent>, decimal> GoPayoffLookup { get; set; }
		public Dictionary<EventIds, decimal> LongGoPayoffCalcdLookup { get; set; }
		public Dictionary<EventIds, decimal> ProgressiveGoPayoffCalcdLookup { get; set; }
		public Dictionary<EventIds, decimal> AggregatePayoffLookup { get; set; }
		public Dictionary<EventIds, Dictionary<RodeoPayoffType, Dictionary<int, decimal>>> PayoffPlacePercentsLookup { get; set; }

		/// <summary>
		/// Example: with CalcingGos [1,2] for an event, an entry in go 3 of that event is dropped,
		/// while an entry in an event absent from the lookup is kept if its CompetitionEventId is
		/// above 0.
		/// </summary>
		public List<EventEntry> GetEntriesInCalcdGos => (Entries != null && Entries.Any() && EventInfoLookup != null ? Entries.Where(x => EventInfoLookup.ContainsKey(x.CompetitionEvent.EventId) ? EventInfoLookup[x.CompetitionEvent.EventId].CalcingGos.Contains(x.CompetitionEvent.GoNumber) : x.CompetitionEventId > 0).ToList() : null) ?? new List<EventEntry>();

		/// <summary>
		/// Same filter as above, but checked against CalcingAverageGos, so gos left out of the
		/// average are dropped.
		/// </summary>
		public List<EventEntry> GetEntriesInAverageCalcdGos => (Entries != null && Entries.Any() && EventInfoLookup != null ? Entries.Where(x => EventInfoLookup.ContainsKey(x.CompetitionEvent.EventId) ? EventInfoLookup[x.CompetitionEvent.EventId].CalcingAverageGos.Contains(x.CompetitionEvent.GoNumber) : x.CompetitionEventId > 0).ToList() : null) ?? new List<EventEntry>();

		public List<RideResult> GetRidesInAverageCalcdGos => (Rides != null && Rides.Any() && EventInfoLookup != null ? Rides.Where(x => EventInfoLookup.ContainsKey(x.CompetitionEvent.EventId) ? EventInfoLookup[x.CompetitionEvent.EventId].CalcingAverageGos.Contains(x.CompetitionEvent.GoNumber) : x.CompetitionEventId > 0).ToList() : null) ?? new List<RideResult>();

		public List<RideResult> GetRidesInMaxAverageCalcdGo
		{
			get
			{
				var calcedRides = GetRidesInAverageCalcdGos;
				// Highest go among all calculated rides, used only for events missing from the
				// lookup; 0 when there are none.
				var maxGoInRides = calcedRides != null && calcedRides.Any() ? calcedRides.Max(x => x.CompetitionEvent.GoNumber) : 0;

				// A ride in a looked-up event is kept only when its go equals the highest of that
				// event's average gos; for example, average gos [1,2,3] keep only go-3 rides.
				return calcedRides
					.Where(x => EventInfoLookup.ContainsKey(x.CompetitionEvent.EventId) ? EventInfoLookup[x.CompetitionEvent.EventId].CalcingAverageGos.Max() == x.CompetitionEvent.GoNumber : x.CompetitionEvent.GoNumber == maxGoInRides)
					.ToList() ?? new List<RideResult>();
			}
		}
		
		/// <summary>
		/// Gives true only if, for every child event, each listed member has an entry in every
		/// average go being calculated; an event with no lookup entry requires nothing. The break
		/// leaves only the go loop for the current member, so later members and events are still
		/// scanned, but once the flag is false it never turns back to true.
		/// </summary>
		public bool GetAllMembersEnteredInAllCalcdAverageGos(List<int> memberIds)
		{
			var allMembersEnteredInAllCalcedAverageGos = true;

			foreach (var eventId in ChildEventIds)
			{
				var eventGos = (this.EventInfoLookup != null && this.EventInfoLookup.ContainsKey(eventId) ? this.EventInfoLookup[eventId].CalcingAverageGos : null) ?? new List<int>();
				var eventEntries = (this.Entries != null ? this.Entries.Where(x => x.CompetitionEvent.EventId == eventId && x.MemberId.HasValue ? memberIds.Contains(x.MemberId.Value) : false).ToList() : null) ?? new List<EventEntry>();

				foreach (var memberId in memberIds)
				{
					foreach (var goNum in eventGos)
					{
						if (!eventEntries.Any(x => x.MemberId == memberId && x.CompetitionEvent.GoNumber == goNum))
						{
							allMembersEnteredInAllCalcedAverageGos = false;
							break;
						}
					}
				}
			}

			return allMembersEnteredInAllCalcedAverageGos;
		}
	}
}
