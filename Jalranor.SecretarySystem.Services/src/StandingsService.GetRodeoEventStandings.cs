/*
 * Builds the standings rows for one rodeo's events. It loads contestant events, competition events
 * (narrowed to the selected brackets), rides, entries with turnout data, team members, added
 * winnings and event configurations, and world standings when asked. It then folds them into one
 * StandingModel per team or lone member; a member already covered by a teammate's row gets no row
 * of their own. Event configuration flags decide whether averages, short Gos and added or ground
 * money count. A selected competition event or Go switches on stock dog precedence, which changes
 * ride filtering, which rows are built and how rows are sorted. Each row then gets a Go place and
 * an average place, with tie counts measured against the whole list, and errors are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// A service providing functionality for the standing section of the secretary.
    /// </summary>
    public partial class StandingsService : ServiceBase, IStandingsService
    {
        #region -- Public Methods --

        /// <summary>
        /// Gets the standing for an event
        /// </summary>
        /// <param name="rodeoId">ID of the rodeo to search in</param>
        /// <param name="eventIds">IDs of the events to search in</param>
        /// <param name="selectedBrackets">IDs of the selected brackets to search in</param>
        /// <param name="selectedCompetitionEventIds">IDs of the competition events of the selected bracket</param>
        /// <param name="selectedGos">A list of Go numbers which represents the selected Gos for standings</param>
        /// <returns>The standings for the passed in event</returns>
        public async Task<List<StandingModel>> GetRodeoEventStandings(int rodeoId, List<EventIds> eventIds,
            List<int> selectedBrackets, List<int> selectedGos, List<int> selectedCompetitionEventIds,
            bool useMoneyInsteadOfScores = false, bool includeWorldStandings = false)
        {
            try
            {
                var standings = new List<StandingModel>();
                // Once any contestant event exists, this becomes the same list object as
                // standings; with no contestant events it stays empty and is returned as is.
                var championshipStandings = new List<StandingModel>();

                // useScore is true when any requested event is Riding and useTime when any is
                // Timed, so a mixed list sets both; both are false when eventIds is null. Wherever
                // both are true, score wins when the code chooses between score and time.
                var useScore = eventIds != null && eventIds.Count(x => x.GetEventType() == EventType.Riding) > 0;
                var useTime = eventIds != null && eventIds.Count(x => x.GetEventType() == EventType.Timed) > 0;

                var showWinnings = useMoneyInsteadOfScores;
                // These defaults hold only when no event configuration matches; otherwise the
                // configuration block below replaces useAverage, averageIncludesShortGos,
                // includeAddedWinnings, groundMoneyCountsInRankings and decimalPrecision.
                var useAverage = true;
                var includeAddedWinnings = true;
                var averageIncludesShortGos = true;

                var dayMoneyCountsInRankings = false;
                var groundMoneyCountsInRankings = false;
                var decimalPrecision = 1;
                // Null selections become empty lists, so the Contains checks in later filters
                // always have a list to search.
                var selectedGoNumbers = selectedGos ?? new List<int>();
                var selectedBracketIds = selectedBrackets ?? new List<int>();

                var unitOfWork = UnitOfWork;
                // Member is loaded with each contestant event because it becomes the dictionary
                // key and the synthetic team member for a member with no team; a null EventId is
                // matched as 0.
                var contestantEvents = await unitOfWork.ContestantEvents
                  .AsNoTracking().Where(x => x.RodeoId == rodeoId && eventIds.Contains(x.EventId ?? 0))
                  .Include(x => x.Member)
                  .ToListAsync();
                var rodeoCompetitionEventsQuery = unitOfWork.CompetitionEvents.AsNoTracking()
                  .Where(x => x.RodeoId == rodeoId && eventIds.Contains(x.EventId));
                // The bracket filter is added only when brackets are selected; a null BracketId is
                // matched as 0, so those competition events drop out under any bracket filter.
                if (selectedBracketIds != null && selectedBracketIds.Any())
                {
                    rodeoCompetitionEventsQuery = rodeoCompetitionEventsQuery
                      .Where(x => selectedBracketIds.Contains(x.BracketId ?? 0));
                }
                var rodeoCompetitionEvents = await rodeoCompetitionEventsQuery.ToListAsync();

                // These IDs drive the ride and entry queries; when empty, both come back empty, no
                // member has entries and no rows are built.
                var competitionEventIds = rodeoCompetitionEvents != null && rodeoCompetitionEvents.Count > 0
                  ? rodeoCompetitionEvents.Select(x => x.CompetitionEventId).ToList()
                  : new List<int>();
                // CompetitionEvent is loaded because ride filtering and averaging read its
                // EventId, GoType and GoNumber.
                var rideResults = await unitOfWork.Rides.AsNoTracking().Where(x => competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                    .Include(x => x.CompetitionEvent)
                    .ToListAsync();
                // CompetitionEvent gives the Go type and number for sorting and the bracket, and
                // TurnoutData feeds the turnout column and the clearing of places.
                var entries = await unitOfWork.EventEntries.AsNoTracking()
                  .Include(x => x.CompetitionEvent)
                    .Include(x => x.TurnoutData)
                  .Where(x => competitionEventIds.Contains(x.CompetitionEventId ?? 0)).ToListAsync();
                // Only positive team IDs are kept, without duplicates, so team members are fetched
                // once per team.
                var teamIds = entries?.Where(x => x.TeamId > 0).Select(x => x.TeamId ?? 0).Distinct().ToList() ?? new List<int>();
                var teamMembers = await unitOfWork.TeamMembers.AsNoTracking()
                    .Include(x => x.Member)
                    .Include(x => x.Team)
                  .Where(x => teamIds.Contains(x.TeamId)).ToListAsync();
                // Added winnings are loaded for the whole rodeo, not per event.
                var addedWinnings = await unitOfWork.AddedWinnings.AsNoTracking().Where(x => x.RodeoId == rodeoId)
                    .ToListAsync();
                var eventConfigurations = await unitOfWork.EventConfigurations.AsNoTracking()
                  .Where(x => eventIds.Contains(x.EventId) && x.RodeoId == rodeoId).ToListAsync();

                var worldStandings = new List<WorldStandingModel>();

                // Without this call worldStandings stays empty, so every row keeps a null world
                // place and zero world earnings.
                if (includeWorldStandings)
                {
                    worldStandings = await WorldStandingsService.GetWorldStandingsForEvent(rodeoId, eventIds, false, false);
                }

                // Maps each event to the Go numbers of its Roughstock or Breakaway competition
                // events, the short Gos. For example, an event with a Roughstock Go 3 and a
                // Breakaway Go 4 maps to [3, 4]. Only competition events that passed the bracket
                // filter are considered.
                var eventShortGoLookup = new Dictionary<EventIds, List<int>>();
                var competitionEventInfo = rodeoCompetitionEvents.Where(x => x.GoType == GoType.Roughstock || x.GoType == GoType.Breakaway)
                  .Select(x => new KeyValuePair<EventIds, List<int>>(x.EventId, new List<int> { x.GoNumber })).ToList();
                foreach (var info in competitionEventInfo)
                {
                    if (eventShortGoLookup.ContainsKey(info.Key))
                        eventShortGoLookup[info.Key].AddRange(info.Value);
                    else
                        eventShortGoLookup.Add(info.Key, info.Value);
                }

                // Precedence is on when either a competition event or a Go is selected; it changes
                // which rides count, which rows are built, the sort order and how Go places are
                // given.
                var useStockDogPrecedence = false;

                if (selectedCompetitionEventIds != null && selectedCompetitionEventIds.Any())
                {
                    useStockDogPrecedence = true;
                }
                else if (selectedGos != null && selectedGos.Any())
                {
                    useStockDogPrecedence = true;
                }
                
                // Each flag is true when any configuration sets it. For example, with two
                // configurations of which one has HasAverage, averages are used; the precision is
                // the largest configured one.
                if (eventConfigurations != null && eventConfigurations.Any())
                {
                    useAverage = eventConfigurations.Count(x => x.HasAverage) > 0;
                    averageIncludesShortGos = eventConfigurations.Count(x => x.HasAverage && x.AverageIncludesShortGos) > 0;
                    includeAddedWinnings = eventConfigurations.Count(x => x.IncludeInWinnings) > 0;
                    groundMoneyCountsInRankings = eventConfigurations.Any(e => e.GroundMoneyIncludedInChampionshipPoints);
                    decimalPrecision = eventConfigurations.Max(x => x.DecimalPrecision);
                }

                if (contestantEvents != null && contestantEvents.Count > 0)
                {
                    // Holds every member already placed in a row, teammates included, so a
                    // teammate's own contestant event does not start a second row. Members with no
                    // entries are never added here, and each later contestant event of theirs is
                    // skipped again for the same reason.
                    var foundMemberIds = new List<int>();
                    foreach (var contEvent in contestantEvents)
                    {
                        if (!foundMemberIds.Contains(contEvent.MemberId))
                        {
                            // These starting values are what a row shows when the member has no
                            // rides: zero money, null Go and average results and a zero average
                            // count.
                            var lastEntryGoPosition = 0;
                            var lastEntryCompetitionPosition = 0;
                            decimal? groundMoney = 0.00m;
                            decimal? dayMoney = 0.00m;
                            decimal? payoff = 0.00m;
                            decimal? goPayoff = 0.00m;
                            int? numberOfAverageScores = 0;
                            decimal? standingsScore = null;
                            decimal? standingsAverageScore = null;
                            decimal? standingsTotalTime = null;
                            int? worldPlace = null;
                            decimal? worldEarnings = 0.00m;
                            var turnouts = new Dictionary<Member, TurnoutCode>();
                            var rideCodes = new Dictionary<Member, RideCodeIds?>();
                            var rerides = new Dictionary<Member, bool>();

                            // A member with no entry in the loaded competition events gets no row
                            // at all.
                            var memberEntries = entries.Where(x => x.MemberId == contEvent.MemberId).ToList() ?? new List<EventEntry>();
                            if (memberEntries != null && memberEntries.Count != 0)
                            {
                                // Rides are taken for this member only, not for teammates.
                                var rideResultsForMember = rideResults.Where(x => x.MemberId == contEvent.MemberId).ToList() ?? new List<RideResult>();
                                var contestantEventsForMember = new List<ContestantEvent>();
                                List<TeamMember> team = null;
                                var showHighlightRow = false;
                                if (rideResultsForMember != null && rideResultsForMember.Count > 0)
                                {
                                    // With stock dog precedence, a ride counts only if its Go
                                    // number is not in the short Go list for its event; otherwise
                                    // only rides whose own Go type is neither Roughstock nor
                                    // Breakaway count. An event with no Roughstock or Breakaway
                                    // competition event has no lookup entry and no short Gos.
                                    var validRideResults = rideResultsForMember.Where(x => (useStockDogPrecedence && !(eventShortGoLookup.TryGetValue(x.CompetitionEvent.EventId, out var shortGos) && shortGos.Contains(x.CompetitionEvent.GoNumber))) ||
                                        (!useStockDogPrecedence && x.CompetitionEvent.GoType != GoType.Roughstock && x.CompetitionEvent.GoType != GoType.Breakaway)).ToList() ?? new List<RideResult>();
                                    // Checked over all the member's rides, not only the valid
                                    // ones, so a member whose only positive result is in an
                                    // excluded Go still gets a Go score or time, summed over the
                                    // valid rides and possibly zero.
                                    var hasSdStandingsScore = rideResultsForMember.Any(x => (useScore && x.TotalScore > 0) || (useTime && x.TotalTime > 0));
                                    standingsScore = useScore && hasSdStandingsScore ? validRideResults.Sum(x => x.TotalScore) : (decimal?)null;
                                    standingsTotalTime = useTime && hasSdStandingsScore ? validRideResults.Sum(x => x.TotalTime ?? 0) : (decimal?)null;
                                    // Ground money from valid rides is used only when ground money
                                    // counts in rankings, where it joins goPayoff.
                                    var groundMoneyNotStockDog = validRideResults.Select(x => x.GroundMoney).DefaultIfEmpty(0.00m).Sum();
                                    // goPayoff covers valid rides only while payoff covers all
                                    // rides. For example, under precedence with Go 3 as a short
                                    // Go, 100 won in Go 1 and 50 in Go 3 give goPayoff 100 and
                                    // payoff 150.
                                    goPayoff = validRideResults.Select(x => x.PayoffMoney).DefaultIfEmpty(0.00m).Sum();
                                    payoff = rideResultsForMember.Sum(x => x.PayoffMoney ?? 0);
                                    if (groundMoneyCountsInRankings)
                                    {
                                        goPayoff = goPayoff + groundMoneyNotStockDog;
                                        payoff = payoff + rideResultsForMember.Sum(x => x.GroundMoney ?? 0);
                                    }
                                    // Day and ground money totals cover all the member's rides
                                    // whatever the configuration says.
                                    dayMoney = rideResultsForMember.Sum(x => x.DayMoney ?? 0);
                                    groundMoney = rideResultsForMember.Sum(x => x.GroundMoney ?? 0);
                                    // Averages are off, include every competed ride, or include
                                    // competed rides outside the short Gos, in that order of
                                    // checks.
                                    if (useAverage == false)
                                    {
                                        standingsAverageScore = null;
                                        numberOfAverageScores = 0;
                                    }
                                    else if (averageIncludesShortGos)
                                    {
                                        // With short Gos included, the total sums competed rides,
                                        // a null time counting as 0; for times the count takes
                                        // only rides with a positive time, while the total takes
                                        // all competed rides.
                                        standingsAverageScore = useAverage == false ? (decimal?)null : rideResultsForMember.Where(x => x.RideCodeId == RideCodeIds.Competed).Sum(x => useScore ? x.TotalScore : x.TotalTime ?? 0);
                                        numberOfAverageScores = useAverage == false ? 0 : rideResultsForMember.Count(x => x.RideCodeId == RideCodeIds.Competed && (useTime == false || x.TotalTime > 0));
                                    }
                                    else
                                    {
                                        // The query stays lazy until materialised below, so each
                                        // short Go filter added in the loop applies to it.
                                        var rideResultsWithStockDogRemoved = rideResultsForMember.Where(x => x.RideCodeId == RideCodeIds.Competed);
                                        if (useTime == true)
                                        {
                                            rideResultsWithStockDogRemoved = rideResultsWithStockDogRemoved.Where(x => x.TotalTime != null && x.TotalTime > 0);
                                        }

                                        // A ride is dropped when its Go number is a short Go of
                                        // any event in the lookup, not only of its own event. For
                                        // example, with event A short Go 3 and event B short Go 4,
                                        // a ride in event A Go 4 is also dropped.
                                        foreach (var eventShortGoLookupEntry in eventShortGoLookup)
                                        {
                                            rideResultsWithStockDogRemoved = rideResultsWithStockDogRemoved
                                              .Where(x => eventShortGoLookupEntry.Value.Contains(x.CompetitionEvent.GoNumber) == false);
                                        }
                                        var betterRideResults = rideResultsWithStockDogRemoved.ToList() ?? new List<RideResult>();
                                        standingsAverageScore = betterRideResults.Sum(x => useScore ? x.TotalScore : x.TotalTime ?? 0);
                                        // Every remaining ride is already Competed, so this equals
                                        // the number of rides left after the filters.
                                        numberOfAverageScores = betterRideResults.Count(x => x.RideCodeId == RideCodeIds.Competed);
                                    }
                                }

                                if (includeAddedWinnings)
                                {
                                    // Added winnings are matched by MemberId against the member
                                    // only, across the whole rodeo, not against the team.
                                    var addedWinningsMemberSum = addedWinnings.Where(x => x.MemberId == contEvent.MemberId)
                                        .Sum(x => x.Amount);
                                    payoff = payoff + addedWinningsMemberSum;
                                }
                                // World place and earnings are matched by member ID; a member
                                // missing from world standings keeps null place and zero earnings.
                                var worldStandingMember = worldStandings.FirstOrDefault(x => x.MemberId == contEvent.MemberId);
                                if (worldStandingMember != null)
                                {
                                    worldPlace = worldStandingMember.Place;
                                    worldEarnings = worldStandingMember.TotalWinnings;
                                }

                                var findTeamId = 0;
                                int? bracket = null;

                                if (memberEntries != null && memberEntries.Count > 0)
                                {
                                    // With no selection firstEntry stays this new EventEntry, so
                                    // the positions come from its default values.
                                    var firstEntry = new EventEntry();
                                    if (selectedCompetitionEventIds != null && selectedCompetitionEventIds.Any())
                                    {
                                        // The first matching entry is taken in load order, before
                                        // the sort below; when the member has no entry in the
                                        // selection it is null and both positions stay 0.
                                        firstEntry = memberEntries.FirstOrDefault(x =>
                                          selectedCompetitionEventIds.Contains(x.CompetitionEventId ?? 0));
                                        // A row is highlighted when the member has any entry in
                                        // the selected competition events.
                                        showHighlightRow = memberEntries.Count(x =>
                                          selectedCompetitionEventIds.Contains(x.CompetitionEventId ?? 0)) > 0;
                                    }
                                    else if (selectedGos != null && selectedGos.Any())
                                    {
                                        firstEntry = memberEntries.FirstOrDefault(x =>
                                          selectedGoNumbers.Contains(x.CompetitionEvent.GoNumber));
                                        showHighlightRow = memberEntries.Count(x =>
                                         selectedGoNumbers.Contains(x.CompetitionEvent.GoNumber)) > 0;
                                    }
                                    
                                    // Sorts entries by Go type value descending, then by Go number
                                    // descending within the same type.
                                    memberEntries.Sort((entry1, entry2) =>
                                    {
                                        if (entry2.CompetitionEvent.GoType == entry1.CompetitionEvent.GoType)
                                        {
                                            return entry2.CompetitionEvent.GoNumber.CompareTo(entry1.CompetitionEvent.GoNumber);
                                        }

                                        return ((int)entry2.CompetitionEvent.GoType).CompareTo((int)entry1.CompetitionEvent.GoType);
                                    });

                                    if (firstEntry != null)
                                    {
                                        lastEntryGoPosition = firstEntry.GoPosition;
                                        lastEntryCompetitionPosition = firstEntry.CompetitionPosition;
                                    }

                                    // The team ID is the first positive one in sorted order, while
                                    // the bracket ends as the last entry's, the lowest Go type
                                    // value and lowest Go number. For example, entries in Go 1 and
                                    // Go 2 of one type take the bracket of Go 1.
                                    foreach (var entry in memberEntries)
                                    {
                                        if (entry.TeamId > 0 && findTeamId == 0)
                                            findTeamId = entry.TeamId.Value;

                                        bracket = entry.CompetitionEvent.BracketId;
                                    }
                                }

                                if (findTeamId > 0)
                                {
                                    team = teamMembers.Where(x => x.TeamId == findTeamId).ToList();
                                }

                                // When the member has no team or is not listed in it, a TeamMember
                                // with TeamId 0 and no Team is added for them, so from here team
                                // is never empty and always holds the member.
                                if (team == null || team.Count == 0 || team.Count(x => x.MemberId == contEvent.MemberId) == 0)
                                {
                                    if (team == null)
                                        team = new List<TeamMember>();

                                    team.Add(new TeamMember
                                    {
                                        Member = contEvent.Member,
                                        MemberId = contEvent.MemberId,
                                        EventId = contEvent.EventId ?? 0,
                                        Event = null,
                                        Team = null,
                                        TeamId = 0,
                                        SequenceNumber = 1,
                                        TeamMemberId = 0
                                    });
                                }

                                // All team member IDs are marked found, so later contestant events
                                // for teammates are skipped.
                                var foundIds = team != null && team.Count > 0
                                  ? team.Select(x => x.MemberId).ToList()
                                  : new List<int>();
                                if (foundIds != null && foundIds.Count > 0)
                                    foundMemberIds.AddRange(foundIds);

                                // Contestant events are gathered for every team member in the same
                                // event as the current one.
                                var theseContestantEvents = contestantEvents.Where(x => foundIds.Contains(x.MemberId) && x.EventId == contEvent.EventId).ToList();
                                if (theseContestantEvents != null && theseContestantEvents.Count > 0)
                                    contestantEventsForMember.AddRange(theseContestantEvents);

                                // Per team member: the reride flag is set when any loaded ride has
                                // the Reride code, the ride code comes from the first loaded ride
                                // (null without rides) and the turnout from the first entry.
                                // Member objects are the dictionary keys, and Dictionary.Add
                                // throws on a key already present.
                                foreach (var tm in team)
                                {
                                    rerides.Add(tm.Member, rideResults != null && rideResults.Count(x => x.MemberId == tm.Member.MemberId && x.RideCodeId == RideCodeIds.Reride) > 0);
                                    rideCodes.Add(tm.Member, rideResults == null || !rideResults.Any(x => x.MemberId == tm.Member.MemberId) ? (RideCodeIds?)null : rideResults.FirstOrDefault(x => x.MemberId == tm.Member.MemberId)?.RideCodeId);
                                    var entrs = entries.Where(x => x.MemberId == tm.Member.MemberId).ToList();
                                    if (entrs != null && entrs.Count > 0)
                                    {
                                        turnouts.Add(tm.Member, entrs[0].TurnoutData);
                                    }
                                    else
                                    {
                                        turnouts.Add(tm.Member, null);
                                    }
                                }
                                // With a competition event or Go selected, rows are built only for
                                // members entered in it; with nothing selected, every member gets a
                                // row (not highlighted).
                                if (showHighlightRow || !useStockDogPrecedence)
                                {
                                    // The Team comes from the first team member; a synthetic
                                    // member has none, so a new Team is used. Places and ties are
                                    // left empty here and filled after sorting.
                                    var standing = new StandingModel
                                    {
                                        ContestantEvents = contestantEventsForMember,
                                        Team = (team != null && team.Count > 0 ? team[0].Team : null) ?? new Team(),
                                        Place = null,
                                        AveragePlace = null,
                                        AverageTies = 0,
                                        AverageTotal = standingsAverageScore,
                                        LastEntryGoPosition = lastEntryGoPosition,
                                        LastEntryCompetitionPosition = lastEntryCompetitionPosition,
                                        PlaceTies = 0,
                                        NumberAverageScores = numberOfAverageScores,
                                        GoScoreOrTime = useScore ? standingsScore : standingsTotalTime,
                                        DecimalPrecision = decimalPrecision,
                                        TotalPayoff = payoff,
                                        GoPayoff = goPayoff,
                                        TotalDayMoney = dayMoney,
                                        TotalGroundMoney = groundMoney,
                                        Turnouts = turnouts,
                                        RideCodes = rideCodes,
                                        Rerides = rerides,
                                        HighlightRow = showHighlightRow,
                                        Bracket = bracket,
                                        WorldPlace = worldPlace,
                                        WorldEarnings = worldEarnings
                                    };
                                    // Members are set on the Team object the row refers to, which
                                    // for a real team is the one loaded with its first member.
                                    standing.Team.Members = team;
                                    standings.Add(standing);
                                }
                            }
                        }
                    }

                    // Go ranking under precedence is ascending, lowest first, for times and
                    // descending, highest first, for scores. Winnings and average ranking use
                    // GoScoreOrTime descending, with no precedence.
                    if (useStockDogPrecedence)
                    {
                        // Nullable.Compare puts null before any value, so rows without a Go result
                        // come first in the ascending time sort and last in the descending score
                        // sort.
                        standings.Sort((entry1, entry2) => useScore ? Nullable.Compare(entry2.GoScoreOrTime, entry1.GoScoreOrTime) : Nullable.Compare(entry1.GoScoreOrTime, entry2.GoScoreOrTime));
                    }
                    else if (showWinnings)
                    {
                        // Winnings mode orders by total payoff, highest first, with null payoffs
                        // last.
                        standings.Sort((entry1, entry2) => Nullable.Compare(entry2.TotalPayoff, entry1.TotalPayoff));
                    }
                    else if (useAverage)
                    {
                        // In average mode rows are still ordered by Go result, highest first; the
                        // average place below does not change this order.
                        standings.Sort((entry1, entry2) => Nullable.Compare(entry2.GoScoreOrTime, entry1.GoScoreOrTime));
                    }
                    else
                    {
                        // With no other mode, rows keep entry order by the last entry's Go
                        // position.
                        standings.Sort((entry1, entry2) => entry1.LastEntryGoPosition.CompareTo(entry2.LastEntryGoPosition));
                    }

                    // Both names now refer to one list, so places written below appear in the
                    // returned rows.
                    if (standings != null)
                        championshipStandings = standings;

                    // Calculate place and ties for each standing
                    foreach (var standing in championshipStandings)
                    {
                        // Marks average-only mode, where the Go place is copied from the average
                        // place below.
                        var resultIsBooleanOnly = false;
                        // A turnout with a non-zero code clears both places, but the average step
                        // below still runs for this row when averages are used and can set its
                        // average place again.
                        if (standing.Turnouts.Count(x => x.Value != null && x.Value.TurnoutCodeId != 0) > 0)
                        {
                            standing.Place = null;
                            standing.PlaceTies = 0;
                            standing.AveragePlace = null;
                            standing.AverageTies = 0;
                        }
                        else if (standing.Rerides.Count(x => x.Value) > 0)
                        {
                            // A reride clears only the Go place; the average place is still
                            // computed below.
                            standing.Place = null;
                            standing.PlaceTies = 0;
                        }
                        else if (useStockDogPrecedence)
                        {
                            // Only a positive Go result earns a place; a null or zero result
                            // leaves the row unplaced.
                            if (standing.GoScoreOrTime > 0)
                            {
                                // Place is one plus the number of rows strictly better (lower
                                // times, higher scores), so ties share a place and the next place
                                // skips. For example, times 5, 5 and 7 give places 1, 1 and 3,
                                // each 5 having one tie. Rows with null values compare false and
                                // are not counted.
                                var tmpPlaceIndex = standings.Count(x => useScore ? x.GoScoreOrTime > standing.GoScoreOrTime : x.GoScoreOrTime < standing.GoScoreOrTime);
                                standing.Place = tmpPlaceIndex + 1;

                                // Ties count every other row with the same Go result, whatever its
                                // turnout or reride status.
                                var resultCount = championshipStandings.Count(x => x.GoScoreOrTime == standing.GoScoreOrTime) - 1;
                                standing.PlaceTies = resultCount;
                            }
                            else
                            {
                                standing.Place = null;
                                standing.PlaceTies = 0;
                            }
                        }
                        else if (showWinnings)
                        {
                            // Payoff place is one plus the rows that won strictly more. For
                            // example, payoffs 300, 200 and 200 give places 1, 2 and 2 with ties
                            // 0, 1 and 1; zero or null payoff gives no place.
                            if (standing.TotalPayoff > 0)
                            {
                                var tmpPlaceIndex = standings.Count(x => x.TotalPayoff > standing.TotalPayoff);
                                var resultCount = championshipStandings.Count(x => x.TotalPayoff == standing.TotalPayoff) - 1;
                                standing.Place = tmpPlaceIndex + 1;
                                standing.PlaceTies = resultCount;
                            }
                            else
                            {
                                standing.Place = null;
                                standing.PlaceTies = 0;
                            }
                        }
                        else if (useAverage)
                        {
                            // Without precedence or winnings, the row's place comes from its
                            // average alone.
                            resultIsBooleanOnly = true;
                        }

                        if (useAverage)
                        {
                            // Only a positive average total is placed. For example, score totals
                            // 160, 150 and 150 give average places 1, 2 and 2 with ties 0, 1 and
                            // 1.
                            if (standing.AverageTotal != null && standing.AverageTotal > 0)
                            {
                                // Average place counts rows with a strictly better total, as the
                                // Go place does: a higher total for scores, a lower positive one
                                // for times.
                                var tmpPlaceIndex = standings.Count(x => useScore ? x.AverageTotal > standing.AverageTotal : x.AverageTotal > 0 && x.AverageTotal < standing.AverageTotal);
                                standing.AveragePlace = tmpPlaceIndex + 1;

                                // Ties count every other row with an equal average total.
                                var resultCount = standings.Count(x => x.AverageTotal == standing.AverageTotal) - 1;
                                standing.AverageTies = resultCount;
                            }
                            else
                            {
                                standing.AveragePlace = null;
                                standing.AverageTies = 0;
                            }

                            // In average-only mode the Go place and ties copy the average results,
                            // so turnout and reride clearing above is undone when an average place
                            // exists.
                            if (resultIsBooleanOnly == true)
                            {
                                standing.Place = standing.AveragePlace;
                                standing.PlaceTies = standing.AverageTies;
                            }
                        }
                        else
                        {
                            // With averages off, every row is left without an average place.
                            standing.AveragePlace = null;
                            standing.AverageTies = 0;
                        }
                    }
                }

                // The returned list is empty when the rodeo has no contestant events for the
                // requested events.
                return championshipStandings;
            } 
            catch (Exception ex)
            {
                // The error is logged with its message, then rethrown with throw so callers get
                // the original exception and stack trace.
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in GetRodeoEventStandings: " + ex.Message);
                throw;
            }
        }
        #endregion
    }
}
