/*
 * Moves contestants from finished competition events into the next events of their bracket flows
 * by creating or updating event entries. CalculatePlacement loads the rodeo's rides, competition
 * events and entries once and passes them down, so the ranking and duplicate checks never reload
 * them. It returns early unless every ride in the related group of events is complete. For each
 * source event it picks flows (overrides first, then stored flows), ranks the source standings
 * once, and then for each flow chooses who advances by the flow's advancement type and orders them
 * by its placement type. Ranking groups rides per member, averages times or scores, gives tied
 * members the same place and attaches each member's total winnings.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using System;
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services;

/// <summary>
/// Holds no state of its own beyond the injected services; the direct queries go through the
/// UnitOfWork that ServiceBase provides.
/// </summary>
public class PlacementService : ServiceBase, IPlacementService
{
    /// <summary>
    /// Used only by IsBracketCompleted, to confirm that every ride in the grouped events is
    /// complete.
    /// </summary>
    private readonly IStandingsService _standingsService;
    /// <summary>
    /// Reads the destination entries and saves each added or updated entry.
    /// </summary>
    private readonly IEventEntryService _eventEntryService;
    /// <summary>
    /// Looks up a source event that is missing from the preloaded list, and tells whether a member
    /// already sits in a destination go.
    /// </summary>
    private readonly ICompetitionEventService _competitionEventService;
    /// <summary>
    /// Supplies season and world standings for the TopStats, WorldStandings and team advancement
    /// types.
    /// </summary>
    private readonly IWorldStandingsService _worldStandingsService;
    /// <summary>
    /// Sums one member's payoff and ground money in GetTotalWinnings.
    /// </summary>
    private readonly IRideResultService _rideResultService;
    /// <summary>
    /// Sends the payoff refresh message once each source event has been handled.
    /// </summary>
    private readonly IEventAggregator _eventAggregator;

    public PlacementService(IStandingsService standingsService, IEventEntryService eventEntryService, ICompetitionEventService competitionEventService, IWorldStandingsService worldStandingsService, IRideResultService rideResultService, IEventAggregator eventAggregator)
    {
        _standingsService = standingsService;
        _eventEntryService = eventEntryService;
        _competitionEventService = competitionEventService;
        _worldStandingsService = worldStandingsService;
        _rideResultService = rideResultService;
        _eventAggregator = eventAggregator;
    }

    /// <summary>
    /// Works one source event at a time. For each flow and each destination event that has no rides
    /// yet, it fills destination slots from a starting position. Each competitor who is not already
    /// in that go advances the position by one.
    /// </summary>
    public async Task CalculatePlacement(int rodeoId, List<int> oldCompetitionEventIds, List<EventIds> eventIds, bool hasBracket, bool isBackToBack)
    {
        // Loaded once, untracked, and shared with the ranking, the has-rides check and the
        // duplicate check.
        var allRides = await GetAllRidesForRodeoAsync(rodeoId);
        var competitionEvents = await GetCompetitionEventsForRodeoAsync(rodeoId);
        var eventEntries = await GetEventEntriesForRodeoAsync(rodeoId);

        // This check uses the caller's eventIds and hasBracket. If any ride in the group is
        // incomplete, nothing is written and no message is sent.
        if (!await IsBracketCompleted(oldCompetitionEventIds, hasBracket, rodeoId, eventIds, isBackToBack))
        {
            return;
        }

        foreach (var competitionEventId in oldCompetitionEventIds)
        {
            LoggerService.Instance.Audit($"Calculating placement for competition event id {competitionEventId}", null, rodeoId);
            // The preloaded list is tried first. The service call covers an id that is not in this
            // rodeo's list; an id found nowhere is skipped.
            var competitionEvent = competitionEvents.FirstOrDefault(ce => ce.CompetitionEventId == competitionEventId);
            if (competitionEvent == null)
            {
                competitionEvent = await _competitionEventService.GetCompetitionEvent(competitionEventId);
                if (competitionEvent == null)
                {
                    continue;
                }
            }

            // A one-item list. GetPlacementModels may widen it to the whole flow group when the
            // event has no bracket.
            var competitionEventIds = new List<int> { competitionEventId };

            var competitionFlows = await GetCompetitionFlowOverridesAsync(competitionEvent.BracketId, competitionEvent.EventId, competitionEvent.RodeoId);
            if (!competitionFlows.Any())
            {
                competitionFlows = await GetCompetitionFlowsAsync(competitionEventIds);
                if (!competitionFlows.Any())
                {
                    continue;
                }
            }

            var allCompetitionEvents = await GetAllCompetitionEventsAsync(competitionEventId, competitionFlows);
            // Standings are ranked once per source event and shared by every flow, so all flows
            // draw from the same places and winnings.
            var (updatedCompetitionEventIds, standings) = await GetPlacementModels(rodeoId, eventIds, competitionEvent, competitionEventIds, allRides);

            foreach (var competitionFlow in competitionFlows)
            {
                var nextCompetitionEvents = await GetNextCompetitionEventsAsync(competitionEventId, competitionFlow);

                if (!nextCompetitionEvents.Any())
                {
                    continue;
                }

                // Flips after each destination that has a DestinationPosition, so alternate
                // destinations start from the opposite end. With DestinationTotalEntries 10 and
                // DestinationPosition 3, the first destination starts at 3 and the second at 10 -
                // 3 + 1 = 8.
                var reverse = false;
                nextCompetitionEvents = nextCompetitionEvents.Distinct().ToList();

                foreach (var nextCompetitionEvent in nextCompetitionEvents)
                {
                    // Reassigned to the destination's event, so the season and world standings
                    // lookups in GetStandingsToAdvance read that event.
                    eventIds = new List<EventIds> { nextCompetitionEvent.EventId };
                    // A destination with any ride at all, finished or not, is treated as started
                    // and left alone.
                    if (DoesNextEventHaveRides(nextCompetitionEvent, allRides))
                    {
                        continue;
                    }

                    var standingsToAdvance = await GetStandingsToAdvance(competitionFlow, competitionEvent, updatedCompetitionEventIds, eventIds, rodeoId, nextCompetitionEvent.Competition.CompetitionType, isBackToBack, standings);

                    var entries = await _eventEntryService.GetByCompetitionEvent(allCompetitionEvents ?? nextCompetitionEvents, false);

                    entries = entries.Where(e => standingsToAdvance.Any(s => s.MemberId == e.MemberId)).ToList();

                    // Without a Place, slots start at 1. With a Place, they start at 0 unless a
                    // DestinationPosition sets the start.
                    var position = competitionFlow.Place == null ? 1 : 0;
                    if (competitionFlow.DestinationPosition != null)
                    {
                        if (reverse && competitionFlow.DestinationTotalEntries != null)
                        {
                            position = competitionFlow.DestinationTotalEntries.Value - competitionFlow.DestinationPosition.Value + 1;
                        }
                        else
                        {
                            position = competitionFlow.DestinationPosition.Value;
                        }

                        reverse = !reverse;
                    }

                    foreach (var competitor in standingsToAdvance)
                    {
                        // A member already in the go is skipped without moving the position, so
                        // the next competitor takes the same slot.
                        if (await _competitionEventService.ContestantAlreadyInGo(nextCompetitionEvent.CompetitionEventId, competitor.MemberId, rodeoId, competitionEvents, eventEntries))
                        {
                            continue;
                        }

                        // With a Place, the slot decides: the entry already at this go position is
                        // reused and its occupant replaced. Without a Place, the member's own
                        // existing entry is reused. When no entry matches, a new one with
                        // EventEntryId 0 is made.
                        var newEntry = competitionFlow.Place != null
                            ? entries.FirstOrDefault(e => e.GoPosition == position) ?? new EventEntry()
                            : entries.FirstOrDefault(e => e.MemberId == competitor.MemberId) ?? new EventEntry();

                        // Competition, go and original positions are written for new entries and
                        // for member-matched entries. A slot-matched existing entry keeps the
                        // positions it had.
                        if (newEntry.EventEntryId == 0 || competitionFlow.Place == null)
                        {
                            newEntry.CompetitionEventId = nextCompetitionEvent.CompetitionEventId;
                            newEntry.CompetitionPosition = position;
                            newEntry.GoPosition = position;
                            newEntry.OriginalCompetitionPosition = position;
                            newEntry.OriginalGoPosition = position;
                        }

                        // The turnout code moves only when the entry changes hands, so a member's
                        // own reused entry keeps its current code.
                        if (newEntry.MemberId != competitor.MemberId)
                        {
                            newEntry.TurnoutCodeId = competitor.TurnoutCodeId;
                        }

                        newEntry.MemberId = competitor.MemberId;
                        // A team id of 0 is stored as null, meaning no team.
                        newEntry.TeamId = competitor.TeamId == 0 ? null : competitor.TeamId;
                        newEntry.IsFeatured = false;
                        newEntry.RodeoId = rodeoId;

                        // The same call saves both new entries and reused ones.
                        await _eventEntryService.AddEventEntry(newEntry, rodeoId, false, true);

                        position++;
                    }
                }
            }

            // Sent once per source event that had flows, after all its flows and destinations are
            // handled.
            _eventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(rodeoId, competitionEvent.EventId));
        }
    }

    /// <summary>
    /// Returns the possibly widened id list together with the ranked standings. Events with a
    /// bracket keep the single id and are ranked from every ride in that bracket. Events without a
    /// bracket are widened to their flow group and earlier goes.
    /// </summary>
    internal async Task<(List<int> competitionEventIds, List<PlacementModel> standings)> GetPlacementModels(int rodeoId, List<EventIds> eventIds, CompetitionEvent competitionEvent, List<int> competitionEventIds, List<RideResult> allRides)
    {
        // A BracketId of null or 0 both count as no bracket.
        var hasBracket = competitionEvent.BracketId is > 0;
        var brackets = new List<int?> { competitionEvent.BracketId };

        if (!hasBracket)
        {
            // The event's own EventId is used as the filter here, not the eventIds parameter.
            competitionEventIds = await GetCompetitionEventIdsForBracket(competitionEventIds, false, rodeoId, new List<EventIds> { competitionEvent.EventId });
        }

        var standings = await GetStandings(hasBracket, competitionEvent.RodeoId, competitionEvent.EventId, brackets, competitionEvent.Event.EventType == EventType.Timed, competitionEventIds, allRides);
        return (competitionEventIds, standings);
    }

    /// <summary>
    /// Picks the advancing standings by advancement type. It reverses them for bottom-to-top fill
    /// and then reorders and renumbers them by placement type. Types not handled by the switch
    /// yield an empty sequence.
    /// </summary>
    internal async Task<IEnumerable<PlacementModel>> GetStandingsToAdvance(FlowPlacementModel competitionFlow, CompetitionEvent competitionEvent, List<int> competitionEventIds, List<EventIds> eventIds, int rodeoId, CompetitionType competitionType, bool isBackToBack, List<PlacementModel> standings)
    {
        // These member ids limit the season and world standings types to members ranked in this
        // source event.
        var memberIds = standings.Select(s => s.MemberId).ToList();
        LoggerService.Instance.Audit($"Getting standings to advance. Advancement Type: {competitionFlow.AdvancementType}, Number of standings: {standings.Count}", standings, rodeoId);
        var standingsToAdvance = Enumerable.Empty<PlacementModel>();
        switch (competitionFlow.AdvancementType)
        {
            case BracketAdvanceType.TopPercent:
                // TopPercent advances everyone outside the top-N window, not the window itself.
                // Turnout entries are added to a copy of the standings list, featured contestants
                // are excluded, and the rest are ordered by descending competition position.
                var topNMembers = GetTopNAverageStandings(competitionFlow, standings, standingsToAdvance).Select(s => s.MemberId).ToList();
                var standingsWithTurnouts = standings.Concat(await GetTurnoutsAsync(competitionEventIds)).ToList();
                standingsToAdvance = standingsWithTurnouts.Where(s => !topNMembers.Contains(s.MemberId) && s.IsFeatured != true).OrderByDescending(s => s.Position);
                break;
            // Sorted by winnings first. Timed events then prefer lower top and average times, and
            // other events prefer higher ones.
            case BracketAdvanceType.StandardTop:
                standingsToAdvance = competitionEvent.Event.EventType == EventType.Timed
                    ? standings.OrderByDescending(s => s.Winnings).ThenBy(s => s.TopTime).ThenBy(s => s.AverageTime)
                    : standings.OrderByDescending(s => s.Winnings).ThenByDescending(s => s.TopTime).ThenByDescending(s => s.AverageTime);
                // AdvanceValue is used as an offset and is reduced once by the count when it is
                // larger. With 5 standings, AdvanceValue 2 skips 2 and AdvanceValue 7 also skips
                // 2.
                var standingPosition = (int)competitionFlow.AdvanceValue;
                if (standingPosition > standingsToAdvance.Count())
                {
                    standingPosition -= standingsToAdvance.Count();
                }

                // A Place adds its own skip of Place - 1 before the offset. With Place 2,
                // AdvanceValue 1, AdvanceTopN 3 and 10 standings, the 3rd to 5th by winnings
                // advance.
                if (competitionFlow.Place != null)
                {
                    standingsToAdvance = standingsToAdvance.Skip(competitionFlow.Place.Value - 1);
                }

                standingsToAdvance = standingsToAdvance.Skip(standingPosition).Take(competitionFlow.AdvanceTopN);
                break;
            case BracketAdvanceType.WinningsExceed:
                // The threshold is inclusive, and the ranked order of the standings is kept.
                standingsToAdvance = standings.Where(s => s.Winnings >= competitionFlow.AdvanceValue);
                break;
            case BracketAdvanceType.MoneyPlace:
                // The place window is reordered by average time and then top time: ascending for
                // timed events, descending otherwise.
                standingsToAdvance = GetTopNAverageStandings(competitionFlow, standings, standingsToAdvance);
                standingsToAdvance = competitionEvent.Event.EventType == EventType.Timed
                    ? standingsToAdvance.OrderBy(s => s.AverageTime).ThenBy(s => s.TopTime)
                    : standingsToAdvance.OrderByDescending(s => s.AverageTime).ThenByDescending(s => s.TopTime);
                break;
            case BracketAdvanceType.TopStats:
                // Season standings are fetched without await. A member qualifies when ranked in
                // this source event and placed within AdvanceTopN.
                standingsToAdvance = _worldStandingsService.GetSeasonStandings(eventIds, rodeoId).Where(s => memberIds.Contains(s.MemberId) && s.Place <= competitionFlow.AdvanceTopN);
                break;
            case BracketAdvanceType.WorldStandings:
                // World standings for the destination event ids are converted to placement models
                // and filtered like the season standings.
                standingsToAdvance = (await _worldStandingsService.GetWorldStandingsForEvent(competitionEvent.RodeoId, eventIds, false, false)).Select(s => s.ConvertToPlacementModel()).Where(s => memberIds.Contains(s.MemberId) && s.Place <= competitionFlow.AdvanceTopN);
                break;
            case BracketAdvanceType.TopTeamStats:
                // One combined season list over both team events, from which GetStandingsForTeam
                // picks one member per team.
                var teamStandings = _worldStandingsService.GetSeasonStandings(new List<EventIds>
                {
                        EventIds.MountedShooting,
                        EventIds.TeamPenning
                }, rodeoId);
                standingsToAdvance = GetStandingsForTeam(teamStandings, competitionEvent.EventId).Where(s => s.Place <= competitionFlow.AdvanceTopN);
                break;
            case BracketAdvanceType.TeamWorldStandings:
                // World standings of both team events are merged into one list before each team is
                // ranked by its top earner.
                var worldStandings = (await _worldStandingsService.GetWorldStandingsForEvent(competitionEvent.RodeoId, new List<EventIds> { EventIds.MountedShooting }, false, false)).Select(s => s.ConvertToPlacementModel()).ToList();
                worldStandings.AddRange((await _worldStandingsService.GetWorldStandingsForEvent(competitionEvent.RodeoId, new List<EventIds> { EventIds.TeamPenning }, false, false)).Select(s => s.ConvertToPlacementModel()).ToList());
                standingsToAdvance = GetStandingsForTeamByTotalMoney(worldStandings, competitionEvent.EventId).Where(s => s.Place <= competitionFlow.AdvanceTopN);
                break;
        }

        // Reversal happens before placement type ordering, so PreviousPosition re-sorts it anyway
        // while the go-based types rotate the reversed order.
        if (competitionFlow.FillOrder == OrderOfFillType.BottomToTop)
        {
            standingsToAdvance = standingsToAdvance.Reverse();
        }

        // The place numbers written by the go-based types replace the places the standings arrived
        // with.
        standingsToAdvance = CalculatePlacementByType(standingsToAdvance.ToList(), competitionFlow.PlacementType, competitionEvent.GoNumber, competitionFlow.AdvanceValue, competitionFlow.FillOrder);

        return standingsToAdvance;
    }

    /// <summary>
    /// Without a Place, keeps standings whose Place lies above AdvanceValue and at or below
    /// AdvanceValue + AdvanceTopN. With AdvanceValue 2 and AdvanceTopN 4, places 3 to 6 are kept,
    /// ordered by place and then position. With a Place, the window is dropped: all standings are
    /// sorted, Place - 1 are skipped and AdvanceTopN are taken.
    /// </summary>
    private static List<PlacementModel> GetTopNAverageStandings(FlowPlacementModel competitionFlow, List<PlacementModel> standings, IEnumerable<PlacementModel> standingsToAdvance)
    {
        var advanceTop = (int)competitionFlow.AdvanceValue + competitionFlow.AdvanceTopN;
        standingsToAdvance = standings.Where(s => s.Place <= advanceTop && s.Place > (int)competitionFlow.AdvanceValue)
            .OrderBy(s => s.Place)
            .ThenBy(s => s.Position)
            .ToList();
        if (competitionFlow.Place.HasValue)
        {
            standings = standings.OrderBy(s => s.Place)
                .ThenBy(s => s.Position)
                .ToList();
            standingsToAdvance = standings.Skip(competitionFlow.Place.Value - 1)
                .ToList();
            standingsToAdvance = standingsToAdvance.Take(competitionFlow.AdvanceTopN)
                .ToList();
        }

        // Both branches assign a List, so this cast holds. The incoming value of the third
        // parameter is always overwritten.
        return (List<PlacementModel>)standingsToAdvance;
    }

    /// <summary>
    /// PreviousPosition orders by the position held in the source event, following the fill order.
    /// The two go-based types rotate the list and renumber places from 1. Any other type returns
    /// the list unchanged.
    /// </summary>
    private IEnumerable<PlacementModel> CalculatePlacementByType(List<PlacementModel> standingsToAdvance, PlacementType placementType, int goNumber, decimal advanceValue, OrderOfFillType fillOrder)
    {
        switch (placementType)
        {
            case PlacementType.PreviousPosition:
                standingsToAdvance = fillOrder == OrderOfFillType.BottomToTop
                    ? standingsToAdvance.OrderByDescending(s => s.Position).ToList()
                    : standingsToAdvance.OrderBy(s => s.Position).ToList();
                break;
            case PlacementType.BasedOnGoTimed:
                standingsToAdvance = AdjustStandingsByGoTimed(standingsToAdvance, goNumber, advanceValue);
                break;
            case PlacementType.BasedOnGoRiding:
                standingsToAdvance = AdjustStandingsByGoRiding(standingsToAdvance, goNumber, advanceValue);
                break;
        }

        return standingsToAdvance;
    }

    /// <summary>
    /// Rotates the list by goNumber × advanceValue, reduced once by the count when larger. With 6
    /// standings, go 2 and advance value 2, the offset is 4: items 4, 5, 0, 1, 2, 3 (zero-based)
    /// get places 1 to 6. The Place values are written onto the given objects.
    /// </summary>
    private List<PlacementModel> AdjustStandingsByGoTimed(List<PlacementModel> standingsToAdvance, int goNumber, decimal advanceValue)
    {
        var newStandingsOrder = new List<PlacementModel>();
        var standingPosition = goNumber * (int)advanceValue;
        if (standingPosition > standingsToAdvance.Count)
        {
            standingPosition -= standingsToAdvance.Count;
        }

        var currentPlace = 1;

        foreach (var standing in standingsToAdvance.Skip(standingPosition))
        {
            standing.Place = currentPlace;
            newStandingsOrder.Add(standing);
            currentPlace++;
        }

        // Wraps the skipped front entries to the end. If the offset is still beyond the count
        // after the one reduction, the skip yields nothing and this loop keeps the original order.
        for (var i = 0; i < standingPosition; i++)
        {
            if (standingsToAdvance.Count > i)
            {
                var standing = standingsToAdvance[i];
                standing.Place = currentPlace;
                newStandingsOrder.Add(standing);
                currentPlace++;
            }
        }

        return newStandingsOrder;
    }

    /// <summary>
    /// Rotates by goNumber while keeping the last advanceValue standings fixed at the end. With 8
    /// standings, go 2 and advance value 2, the order becomes indexes 2, 3, 4, 5, 0, 1, 6, 7 with
    /// places 1 to 8.
    /// </summary>
    private List<PlacementModel> AdjustStandingsByGoRiding(List<PlacementModel> standingsToAdvance, int goNumber, decimal advanceValue)
    {
        var newStandingsOrder = new List<PlacementModel>();
        var standingPosition = goNumber;
        if (standingPosition > standingsToAdvance.Count)
        {
            standingPosition -= standingsToAdvance.Count;
        }

        var currentPlace = 1;

        // The middle block runs from the offset up to the held-back tail. A negative count makes
        // Take return nothing.
        foreach (var standing in standingsToAdvance.Skip(standingPosition).Take(standingsToAdvance.Count - standingPosition - (int)advanceValue))
        {
            standing.Place = currentPlace;
            newStandingsOrder.Add(standing);
            currentPlace++;
        }

        // Capping at the tail's start keeps the wrapped front entries from repeating tail members.
        for (var i = 0; i < Math.Min(standingPosition, standingsToAdvance.Count - (int)advanceValue); i++)
        {
            if (standingsToAdvance.Count > i)
            {
                var standing = standingsToAdvance[i];
                standing.Place = currentPlace;
                newStandingsOrder.Add(standing);
                currentPlace++;
            }
        }

        // The held-back tail is added last in its existing order.
        for (var i = standingsToAdvance.Count - (int)advanceValue; i < standingsToAdvance.Count; i++)
        {
            if (standingsToAdvance.Count > i)
            {
                var standing = standingsToAdvance[i];
                standing.Place = currentPlace;
                newStandingsOrder.Add(standing);
                currentPlace++;
            }
        }

        return newStandingsOrder;
    }

    /// <summary>
    /// Sets the team place based on the place of the top team member
    /// </summary>
    /// <param name="standings">
    /// An ordered list of all standing placements
    /// </param>
    /// <param name="eventId">
    /// The event id to determine which team member is the primary team member
    /// </param>
    /// <returns>A list of top team members, their place reflective of their team</returns>
    private List<PlacementModel> GetStandingsForTeam(IEnumerable<PlacementModel> standings, EventIds eventId)
    {
        var teamStandings = new List<PlacementModel>();
        var place = 1;
        foreach (var standing in standings)
        {
            // The partner is another member with the same non-null TeamId. Standings without a
            // team never find one and are skipped.
            var otherTeamMember = standings.FirstOrDefault(s => standing.TeamId != null && s.TeamId == standing.TeamId && s.MemberId != standing.MemberId);

            // A team is placed only once, at its first member in list order, and place counts only
            // the teams that are added.
            if (otherTeamMember == null || teamStandings.Any(s => s.MemberId == standing.MemberId || s.MemberId == otherTeamMember.MemberId))
            {
                continue;
            }

            // The standing itself is kept when it belongs to the event. Otherwise the partner is
            // taken, whatever the partner's event, and the Place is written onto that object.
            if (standing.EventId == eventId)
            {
                standing.Place = place;
                teamStandings.Add(standing);
            }
            else
            {
                otherTeamMember.Place = place;
                teamStandings.Add(otherTeamMember);
            }

            place++;
        }

        return teamStandings;
    }

    /// <summary>
    /// Sets the team place based on the total money
    /// </summary>
    /// <param name="standings">
    /// An ordered list of all standing placements
    /// </param>
    /// <param name="eventId">
    /// The event id to determine which team member is the primary team member
    /// </param>
    /// <returns>A list of top team members, their place reflective of their team</returns>
    internal List<PlacementModel> GetStandingsForTeamByTotalMoney(IEnumerable<PlacementModel> standings, EventIds eventId)
    {
        var teamStandings = new List<PlacementModel>();
        var seenTeams = new HashSet<int>();
        // Only teamed standings with winnings count. Sorting by winnings descending makes each
        // team's place follow its higher earner.
        var result = standings.Where(s => s.TeamId.HasValue && s.Winnings.HasValue).OrderByDescending(s => s.Winnings.Value).ToList();
        var place = 1;
        foreach (var standing in result)
        {
            if (seenTeams.Contains(standing.TeamId!.Value))
            {
                continue;
            }

            // The partner is searched in the full input, so a partner without winnings still
            // completes the team.
            var otherTeamMember = standings.FirstOrDefault(s => s.TeamId == standing.TeamId && s.MemberId != standing.MemberId);
            if (otherTeamMember == null)
            {
                continue;
            }

            seenTeams.Add(standing.TeamId.Value);

            PlacementModel teamStanding;
            if (standing.EventId == eventId)
            {
                teamStanding = standing;
            }
            else if (otherTeamMember.EventId == eventId)
            {
                teamStanding = otherTeamMember;
            }
            else
            {
                // When neither member is in the event, the higher earner represents the team, and
                // a tie goes to the first found. Winnings of 500 against 300 pick the 500 member.
                teamStanding = (standing.Winnings ?? 0) >= (otherTeamMember.Winnings ?? 0) ? standing : otherTeamMember;
            }

            teamStanding.Place = place;
            teamStandings.Add(teamStanding);
            place++;
        }

        return teamStandings;
    }

    /// <summary>
    /// Counts any ride for the event, including rides not yet scored.
    /// </summary>
    private bool DoesNextEventHaveRides(CompetitionEvent nextCompetitionEvent, List<RideResult> allRides)
    {
        return allRides.Any(x => x.CompetitionEventId == nextCompetitionEvent.CompetitionEventId);
    }

    /// <summary>
    /// Uses the same id grouping as ranking, so the gate and the standings cover the same events.
    /// </summary>
    internal async Task<bool> IsBracketCompleted(List<int> competitionEventIds, bool hasBracket, int rodeoId, List<EventIds> eventIds, bool isBackToBack)
    {
        var competitionEventIdsForBracket = await GetCompetitionEventIdsForBracket(competitionEventIds, hasBracket, rodeoId, eventIds);
        return await _standingsService.AllRidesComplete(competitionEventIdsForBracket);
    }

    /// <summary>
    /// Flows in which any of the given events is a source (not a destination), with duplicate flow
    /// ids removed.
    /// </summary>
    internal virtual async Task<List<FlowPlacementModel>> GetCompetitionFlowsAsync(List<int> competitionEventIds)
    {
        var unitOfWork = UnitOfWork;

        var flows = await unitOfWork.CompetitionEventFlows
                .Join(unitOfWork.CompetitionFlows,
                    cef => cef.CompetitionFlowId,
                    cf => cf.CompetitionFlowId,
                    (cef, cf) => new { cef, cf })
                .Where(h => competitionEventIds.Contains(h.cef.CompetitionEventId) && h.cef.ChildType != EventFlowChildType.Destination)
                .Select(h => h.cf)
                .ToListAsync();

        return flows.Select(cf => new FlowPlacementModel(cf)).DistinctBy(p => p.CompetitionFlowId).ToList();
    }

    /// <summary>
    /// Overrides are matched by source bracket, event and rodeo. An empty result makes the caller
    /// use the stored flows.
    /// </summary>
    protected virtual async Task<List<FlowPlacementModel>> GetCompetitionFlowOverridesAsync(int? bracketId, EventIds eventId, int rodeoId)
    {
        var overrides = await UnitOfWork.CompetitionEventFlowOverrides
            .Where(cef => cef.SourceBracketId == bracketId && cef.EventId == eventId && cef.RodeoId == rodeoId)
            .ToListAsync();

        return overrides.Select(q => new FlowPlacementModel(q)).ToList();
    }

    /// <summary>
    /// With a flow id, takes the destination rows of that flow whose event has the source's
    /// EventId. Without one, takes events in the override's destination bracket and rodeo with that
    /// EventId.
    /// </summary>
    protected virtual async Task<List<CompetitionEvent>> GetNextCompetitionEventsAsync(int competitionEventId, FlowPlacementModel flowPlacement)
    {
        if (flowPlacement.CompetitionFlowId != null)
        {
            var targetEventId = await UnitOfWork.CompetitionEvents.Where(ce => ce.CompetitionEventId == competitionEventId).Select(ce => ce.EventId).FirstOrDefaultAsync();

            return await UnitOfWork.CompetitionEventFlows.Where(flow => flow.ChildType == EventFlowChildType.Destination && flow.CompetitionFlowId == flowPlacement.CompetitionFlowId && flow.CompetitionEvent.EventId == targetEventId)
                .Select(flow => flow.CompetitionEvent).Include(ce => ce.Event).ToListAsync();
        }

        // An override without a flow id targets every competition event in its destination bracket
        // for the source's event. One unit of work serves the query and its subquery.
        var unitOfWork = UnitOfWork;
        // One unit of work serves both the outer query and its subquery, so the subquery can run
        // inside the same database query.
        return await unitOfWork.CompetitionEvents.Include(c => c.Event)
            .Where(ce => ce.BracketId == flowPlacement.DestinationBracketId && ce.RodeoId == flowPlacement.RodeoId
                                                                            && ce.EventId == unitOfWork.CompetitionEvents.Where(ce2 => ce2.CompetitionEventId == competitionEventId).Select(ce2 => ce2.EventId).FirstOrDefault())
            .ToListAsync();
    }

    /// <summary>
    /// Returns null instead of an empty list when no flow carries an id, which the caller uses to
    /// fall back to the destination list.
    /// </summary>
    protected virtual async Task<List<CompetitionEvent>?> GetAllCompetitionEventsAsync(int competitionEventId, List<FlowPlacementModel> competitionFlows)
    {
        var unitOfWork = UnitOfWork;

        var competitionFlowIds = competitionFlows.Select(c => c.CompetitionFlowId).Where(id => id != null).ToList();

        if (competitionFlowIds.Any())
        {
            if (unitOfWork.CompetitionEvents == null)
            {
                throw new InvalidOperationException("CompetitionEvents DbSet is not initialized. Check your DI or test setup.");
            }

            // Get the event ID of the current competition event
            var eventId = await unitOfWork.CompetitionEvents.Where(ce => ce.CompetitionEventId == competitionEventId)
                .Select(ce => ce.EventId)
                .FirstOrDefaultAsync();

            // Get all competition events associated with the competition flows, matching the event ID
            return await unitOfWork.CompetitionEventFlows
                .Where(flow => flow.ChildType == EventFlowChildType.Destination
                               && competitionFlowIds.Contains(flow.CompetitionFlowId)
                               && flow.CompetitionEvent != null
                               && flow.CompetitionEvent.EventId == eventId)
                .Select(flow => flow.CompetitionEvent)
                .Include(c => c.Event)
                .ToListAsync();
        }

        return null;
    }

    /// <summary>
    /// Falls back to the given ids when no related ids are found, so a lone event is still checked
    /// and ranked on its own.
    /// </summary>
    private async Task<List<int>> GetCompetitionEventIdsForBracket(List<int> competitionEventIds
        , bool hasBracket, int rodeoId, List<EventIds> eventIds)
    {
        var competitionEventIdsForBracket =
            await GetFlowCompetitionEventIdsForBracketAsync(competitionEventIds, hasBracket, rodeoId, eventIds);

        if (!competitionEventIdsForBracket.Any())
        {
            competitionEventIdsForBracket = competitionEventIds;
        }

        return competitionEventIdsForBracket;
    }

    /// <summary>
    /// With a bracket, returns every event of the rodeo that shares bracket, event and rodeo with
    /// any bracketed input. Without one, returns the flow siblings and then may add earlier goes.
    /// </summary>
    internal virtual async Task<List<int>> GetFlowCompetitionEventIdsForBracketAsync(List<int> competitionEventIds
        , bool hasBracket, int rodeoId, List<EventIds> eventIds)
    {
        var unitOfWork = UnitOfWork;

        var competitionEventIdsForBracket = new List<int>();
        if (hasBracket)
        {
            // A self-join on bracket, event and rodeo. An input in bracket 4 of one event returns
            // all competition events of that bracket and event, the input included.
            competitionEventIdsForBracket = await unitOfWork.CompetitionEvents
                .Join(unitOfWork.CompetitionEvents,
                    ce => new { ce.BracketId, ce.EventId, ce.RodeoId },
                    ce2 => new { ce2.BracketId, ce2.EventId, ce2.RodeoId },
                    (ce, ce2) => new { ce, ce2 })
                .Where(h => competitionEventIds.Contains(h.ce2.CompetitionEventId) && h.ce2.BracketId != null && h.ce2.BracketId > 0 && h.ce.RodeoId == rodeoId)
                .Select(h => h.ce.CompetitionEventId)
                .ToListAsync();

            return competitionEventIdsForBracket;
        }

        // Flow siblings are the events that share a non-destination flow with an input and whose
        // event id is in the filter.
        competitionEventIdsForBracket =
            await GetInitialFlowCompetitionEventIdsAsync(unitOfWork, competitionEventIds, eventIds);

        if (competitionEventIdsForBracket.Count > 0)
        {
            var additionalIds = new List<int>();
            var firstId = competitionEventIdsForBracket.First();
            var currentCompetitionEvent = await unitOfWork.CompetitionEvents
                .FirstOrDefaultAsync(c => c.CompetitionEventId == firstId);

            // A missing configuration counts as AverageIncludesShortGos being false.
            var configuration = await unitOfWork.EventConfigurations
                .FirstOrDefaultAsync(ec => ec.EventId == currentCompetitionEvent.EventId && ec.RodeoId == rodeoId);

            var averageIncludesShortGos = configuration?.AverageIncludesShortGos ?? false;

            // Earlier goes are added when the flow group has more than one event, or when short
            // goes count in the average and the first event is a timed or riding-and-timed go.
            if (competitionEventIdsForBracket.Count > 1 || (averageIncludesShortGos &&
                                                            currentCompetitionEvent.GoType is GoType.Timed
                                                                or GoType.RidingAndTimed))
            {
                foreach (var additionalCompetitionEventIds in competitionEventIdsForBracket)
                {
                    additionalIds.AddRange(
                        await GetAdditionalCompetitionEventIdsAsync(unitOfWork, additionalCompetitionEventIds, rodeoId));
                }

                // Only ids not already present are appended, so the original ids stay first and
                // none repeats.
                competitionEventIdsForBracket.AddRange(additionalIds.Distinct().Except(competitionEventIdsForBracket).ToList());
            }
        }

        return competitionEventIdsForBracket;
    }

    /// <summary>
    /// Both query parts stay deferred and are joined on flow id into one distinct list. An input
    /// event appears in the result itself when its event id passes the filter.
    /// </summary>
    private async Task<List<int>> GetInitialFlowCompetitionEventIdsAsync(ISecretarySystemUnitOfWork unitOfWork,
        List<int> initialEventIds, List<EventIds> filterEventTypes)
    {
        var validCompetitionEventIds = unitOfWork.CompetitionEvents
            .Where(ev => filterEventTypes.Contains(ev.EventId))
            .Select(ev => ev.CompetitionEventId);

        var initialQuery = unitOfWork.CompetitionEventFlows
            .Where(sf => initialEventIds.Contains(sf.CompetitionEventId) && sf.ChildType != EventFlowChildType.Destination);

        var targetQuery = unitOfWork.CompetitionEventFlows
            .Where(tf => tf.ChildType != EventFlowChildType.Destination &&
                         validCompetitionEventIds.Contains(tf.CompetitionEventId));

        return await initialQuery
            .Join(targetQuery,
                src => src.CompetitionFlowId,
                tgt => tgt.CompetitionFlowId,
                (src, tgt) => tgt.CompetitionEventId)
            .Distinct()
            .ToListAsync();
    }

    /// <summary>
    /// Returns unbracketed events of the same event and rodeo up to the current go number, the
    /// current event included when it is unbracketed. A Timed go also takes Riding goes, and a
    /// RidingAndTimed go takes both. An unknown id yields an empty list.
    /// </summary>
    private async Task<List<int>> GetAdditionalCompetitionEventIdsAsync(ISecretarySystemUnitOfWork unitOfWork,
        int competitionEventId, int rodeoId)
    {
        var currentCompetitionEvent = await unitOfWork.CompetitionEvents
            .FirstOrDefaultAsync(c => c.CompetitionEventId == competitionEventId);

        if (currentCompetitionEvent == null) return new List<int>();

        return await unitOfWork.CompetitionEvents
            .Where(ev => ((ev.GoType == currentCompetitionEvent.GoType) ||
                          (currentCompetitionEvent.GoType == GoType.Timed &&
                           ev.GoType == GoType.Riding) ||
                          (currentCompetitionEvent.GoType == GoType.RidingAndTimed &&
                           (ev.GoType == GoType.Riding || ev.GoType == GoType.Timed)))
                         && ev.EventId == currentCompetitionEvent.EventId && ev.RodeoId == currentCompetitionEvent.RodeoId && (ev.BracketId ?? 0) == 0
                         && ev.GoNumber <= currentCompetitionEvent.GoNumber)
            .Select(ev => ev.CompetitionEventId)
            .ToListAsync();
    }

    protected virtual async Task<List<int?>> GetBracketsForCompetitionEventIdAsync(int competitionEventId)
    {
        // Empty when no competition event has the id.
        var result = await UnitOfWork.CompetitionEvents.Where(c => c.CompetitionEventId == competitionEventId)
            .Select(ce => ce.BracketId)
            .ToListAsync();

        return result;
    }

    /// <summary>
    /// Groups rides per member, orders the groups, and gives them places with ties. Timed results
    /// are then reversed, so they are listed slowest first while their places stay as assigned.
    /// </summary>
    public async Task<List<PlacementModel>> GetStandings(bool hasBracket, int rodeoId, EventIds eventId, List<int?> bracketIds, bool isTimed,
        List<int> competitionEventIds, List<RideResult> allRides)
    {
        var groupedQuery = (await GetStandingsQueryAsync(hasBracket, rodeoId, eventId, bracketIds, competitionEventIds, allRides)).GroupBy(c => c.MemberId);

        // A null or zero time counts as 99, which sinks missing times to the bottom, and ties are
        // ordered by the first ride's team id. Riding events rank by descending average score.
        var groupedWithAverage = isTimed
            ? groupedQuery.OrderBy(g => g.Average(r => r.TotalTime is null or 0 ? 99 : r.TotalTime.Value)).ThenBy(g => g.First().EventEntry.TeamId)
            : groupedQuery.OrderByDescending(g => g.Average(r => r.TotalScore));

        var rideResults = CalculatePlaces(groupedWithAverage.ToList(), isTimed);
        if (isTimed)
        {
            rideResults.Reverse();
        }

        return await CopyToPlacementModelAsync(rideResults, eventId, allRides);
    }

    /// <summary>
    /// Filters the preloaded rides in memory. The bracketed path ignores competitionEventIds and
    /// takes every ride of the event within the bracket ids. The unbracketed path needs the ride's
    /// competition event in the id list and its bracket in the list, unless the list is empty.
    /// </summary>
    protected virtual Task<List<RideResult>> GetStandingsQueryAsync(bool hasBracket, int rodeoId, EventIds eventId, List<int?> bracketIds, List<int> competitionEventIds, List<RideResult> allRides)
    {
        List<RideResult> groupedQuery;

        if (hasBracket)
        {
            groupedQuery = allRides.Where(r =>
                    r.RodeoId == rodeoId
                    && r.CompetitionEvent.EventId == eventId
                    && bracketIds.Contains(r.CompetitionEvent.BracketId))
                .ToList();
        }
        else
        {
            // Ordering by Place before grouping keeps each member's best-placed ride first in its
            // group, and that ride becomes the member's representative in CalculatePlaces.
            groupedQuery = allRides
                .Where(r =>
                    r.CompetitionEventId.HasValue &&
                    r.CompetitionEvent.EventId == eventId &&
                    (bracketIds.Contains(r.CompetitionEvent.BracketId) || !bracketIds.Any()) &&
                    competitionEventIds.Contains(r.CompetitionEventId.Value)
                )
                .OrderBy(c => c.Place)
                .ToList();
        }

        return Task.FromResult(groupedQuery);
    }

    /// <summary>
    /// Builds a placement with Place 99 from each entry that carries a turnout code in the given
    /// events, so TopPercent can count those members too.
    /// </summary>
    protected virtual async Task<IEnumerable<PlacementModel>> GetTurnoutsAsync(List<int> competitionEventIds)
    {
        var placements = new List<PlacementModel>();

        var entries = await UnitOfWork.EventEntries
            .Where(e => competitionEventIds.Contains(e.CompetitionEventId.Value) && e.TurnoutCodeId != null)
            .ToListAsync();

        foreach (var entry in entries)
        {
            var placement = new PlacementModel
            {
                MemberId = entry.MemberId!.Value,
                Place = 99,
                Position = entry.CompetitionPosition,
                TeamId = entry.TeamId,
                IsFeatured = entry.IsFeatured,
                TurnoutCodeId = entry.TurnoutCodeId
            };

            placements.Add(placement);
        }

        return placements;
    }

    /// <summary>
    /// Gives tied averages the same place and skips the places that follow. Riding averages of 60,
    /// 60 and 55 get places 1, 1 and 3. A member whose average is 99 (timed) or 0 (riding) gets
    /// place 999 but still uses up a position.
    /// </summary>
    private List<RideResult> CalculatePlaces(List<IGrouping<int, RideResult>> groupedRides, bool timedEvent)
    {
        var list = new List<RideResult>();
        var averageScore = 0M;
        var topScore = 0M;
        // Starting at -1, which no average equals, makes the first group always set its place.
        var lastAverageScore = -1M;
        var currentPosition = 1;
        var position = 0;
        foreach (var rides in groupedRides)
        {
            var rideResult = rides.ToList();
            if (rideResult == null || !rideResult.Any())
            {
                continue;
            }

            if (position == 0)
            {
                position = 1;
            }

            var gotDidnt = false;

            if (timedEvent)
            {
                averageScore = rideResult.Average(g => g.TotalTime is null or 0 ? 99 : g.TotalTime.Value);
                topScore = rideResult.Min(g => g.TotalTime is null or 0 ? 99 : g.TotalTime.Value);

                if (averageScore == 99)
                {
                    gotDidnt = true;
                }
            }
            else
            {
                averageScore = rideResult.Average(g => g.TotalScore);
                topScore = rideResult.Max(g => g.TotalScore);

                if (averageScore == 0)
                {
                    gotDidnt = true;
                }
            }

            // A new place is set only when the average differs from the one before. Because groups
            // arrive sorted, equal averages sit next to each other.
            if (lastAverageScore != averageScore)
            {
                currentPosition = position;
            }

            // A copy of the group's first ride, so the totals written below stay off the shared
            // ride list that winnings are summed from.
            var first = new RideResult { EventEntry = rideResult.First().EventEntry, Member = rideResult.First().Member };
            first.CopyFrom(rideResult.First());

            first.Place = (gotDidnt ? 999 : currentPosition);
            // Totals are written onto the copy of the group's first ride. That copy alone
            // represents the member from here on.
            first.PayoffMoney = rideResult.Sum(g => g.PayoffMoney);
            first.GroundMoney = rideResult.Sum(g => g.GroundMoney);
            first.AverageTime = averageScore;
            first.TopTime = topScore;

            position++;

            lastAverageScore = averageScore;

            list.Add(first);
        }

        return list;
    }

    /// <summary>
    /// Uses the first configuration for the event id, whatever its rodeo. With none found, an empty
    /// list is returned and nobody advances.
    /// </summary>
    protected virtual async Task<List<PlacementModel>> CopyToPlacementModelAsync(List<RideResult> rides, EventIds eventId, List<RideResult> allRides)
    {
        var config = await UnitOfWork.EventConfigurations.FirstOrDefaultAsync(e => e.EventId == eventId);
        if (config == null)
        {
            return new List<PlacementModel>();
        }

        var groundMoneyIncludedInChampionship = config.GroundMoneyIncludedInChampionshipPoints;

        var placementModels = new List<PlacementModel>();
        foreach (var ride in rides)
        {
            // Winnings come from the member's rides in this event and rodeo, not only from the
            // rides grouped here.
            var placementModel = new PlacementModel
            {
                TeamId = ride.EventEntry.TeamId,
                MemberId = ride.MemberId,
                MemberName = ride.Member.GetName(),
                Place = ride.Place,
                Position = ride.CompetitionPosition,
                TopTime = ride.TopTime,
                AverageTime = ride.AverageTime,
                TurnoutCodeId = ride.EventEntry.TurnoutCodeId,
                IsFeatured = ride.EventEntry.IsFeatured.GetValueOrDefault(),
                Winnings = await GetTotalWinnings(ride.RodeoId, ride.MemberId, new List<EventIds> { eventId }, groundMoneyIncludedInChampionship, allRides),
            };

            placementModels.Add(placementModel);
        }

        return placementModels;
    }

    internal async Task<decimal> GetTotalWinnings(int rodeoId, int memberId, List<EventIds> eventIds, bool groundMoneyIncludedInChampionship, List<RideResult> allRides)
    {
        // Sums payoff money and, when the configuration includes it, ground money; missing amounts
        // count as 0.
        return (await _rideResultService.GetRidesForContestant(rodeoId, new List<int> { memberId }, eventIds, true, null, allRides)).Sum(c => (c.PayoffMoney ?? 0) + (groundMoneyIncludedInChampionship ? c.GroundMoney ?? 0 : 0));
    }

    internal virtual async Task<List<RideResult>> GetAllRidesForRodeoAsync(int rodeoId)
    {
        // Loaded untracked with entry, competition event and member. Ranking writes its places
        // and totals onto copies of these rides, and none of them is saved.
        return await UnitOfWork.Rides.Where(r => r.RodeoId == rodeoId).Include(r => r.EventEntry).Include(r => r.CompetitionEvent).Include(r => r.Member).AsNoTracking().ToListAsync();
    }

    internal virtual async Task<List<CompetitionEvent>> GetCompetitionEventsForRodeoAsync(int rodeoId)
    {
        // Tracked by the context, unlike the rides, and used both for lookup by id and for the
        // duplicate go check.
        return await UnitOfWork.CompetitionEvents.Where(r => r.RodeoId == rodeoId).ToListAsync();
    }

    internal virtual async Task<List<EventEntry>> GetEventEntriesForRodeoAsync(int rodeoId)
    {
        // Every entry of the rodeo, handed to the duplicate go check so that it does not query
        // entries again.
        return await UnitOfWork.EventEntries.Where(r => r.RodeoId == rodeoId).ToListAsync();
    }
}
