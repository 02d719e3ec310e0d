/*
 * Reads and recalculates rodeo standings: a per-member aggregate (average) for each event, with
 * world and all around standings passed through to the world standings service. After a turnout,
 * the post-turnout method marks the given competition events complete in one batch. It then
 * decides from their go types and event configurations whether to rebuild the aggregate, and runs
 * the all around calculation once every competition event of the rodeo is complete. The aggregate
 * calculation walks each event's competition events, entries and rides, and sums a count and a
 * score or time for each member with an eligible qualified ride. It then ranks the results and,
 * when saving, replaces the stored aggregate rows with the new ones. All database work goes
 * through the UnitOfWork property, and the aggregate pass turns off its automatic change detection
 * while it runs.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public partial class StandingsService : ServiceBase, IStandingsService
    {
        /// <summary>
        /// Keeps the injected services; queries themselves go through the UnitOfWork property
        /// rather than anything passed here.
        /// </summary>
        public StandingsService(
                     IEventConfigurationService eventConfigService,
                     ICompetitionEventService compEvtService,
                     IEventEntryService eventEntryService,
                     IAggregateDataService aggDataService,
                     IWorldStandingsService worldStandingsService)
        {
            EventConfigurationService = eventConfigService;
            this.CompEventService = compEvtService;
            this.EventEntryService = eventEntryService;
            this.AggDataService = aggDataService;
            this.WorldStandingsService = worldStandingsService;
        }

        private IEventConfigurationService EventConfigurationService { get; }
        private ICompetitionEventService CompEventService { get; }
        private IEventEntryService EventEntryService { get; }
        private IAggregateDataService AggDataService { get; }
        private IWorldStandingsService WorldStandingsService { get; }

        public async Task<List<AggregateData>> GetAggregateStandings(int rodeoId, List<EventIds> eventIds)
        {
            // Returns the stored aggregate rows of the given events at this rodeo, lowest Place
            // first; it reads what the aggregate calculation last saved and computes nothing.
            var results = await UnitOfWork.AggregateData
                .Where(a => eventIds.Contains(a.EventId) && a.RodeoId == rodeoId)
                .OrderBy(o => o.Place)
                .ToListAsync();

            return results;
        }

        public async Task<List<WorldStandingModel>> GetWorldStandings(int rodeoId, List<EventIds> eventIds)
        {
            // Delegates to the world standings service; the two false flags are passed as they
            // stand.
            List<WorldStandingModel> results = await this.WorldStandingsService.GetWorldStandingsForEvent(rodeoId, eventIds, false, false);
            return results;
        }

        public async Task<List<WorldAllAroundData>> GetWorldAllAroundStandings(int rodeoId)
        {
            // Delegates in the same way, with a single false flag.
            List<WorldAllAroundData> results = await this.WorldStandingsService.GetWorldAllAroundStandings(rodeoId, false);
            return results;
        }

        /// <summary>
        /// Recalculates the standings after a turnout: marks the competition events complete, recalculates the average
        /// where it applies and the all around when every competition event of the rodeo is complete.
        /// </summary>
        /// <returns>A task which will calculate the standings.</returns>
        public async Task CalcRodeoEventStandingsPostTurnout(int rodeoId, List<int> competitionEventIds)
        {
            // Distinct event ids of the batch, in the order first seen; these are the events whose
            // aggregate gets rebuilt.
            List<EventIds> relatedEventIds = new List<EventIds>();
            var uow = UnitOfWork;
            // Starts true and is only ever turned off, so one competition event that rules out the
            // average stops the aggregate rebuild for every event in the batch.
            bool recalculateAverage = true;

            var compEvts = uow.CompetitionEvents
                .Where(c => competitionEventIds.Contains(c.CompetitionEventId))
                .Include(e => e.Event)
                .ToList();

            // None of the ids matched, so nothing is marked complete and no standings are touched.
            if (compEvts.Count <= 0)
            {
                return;
            }

            var batchStopwatch = Stopwatch.StartNew();
            // Marks the whole batch complete in one call; the returned map holds each competition
            // event's resulting completion state by id.
            Dictionary<int, bool> completeStates = await CompEventService.SetCompleteBatch(competitionEventIds);
            LoggerService.Instance.Info($"PERF: CalcRodeoEventStandingsPostTurnout - SetCompleteBatch completed in {batchStopwatch.ElapsedMilliseconds}ms for {competitionEventIds.Count} events", rodeoId);

            foreach (var compEvt in compEvts)
            {
                if (!relatedEventIds.Contains(compEvt.EventId))
                {
                    relatedEventIds.Add(compEvt.EventId);
                }

                // Copies the new state onto the loaded entity; ids missing from the map keep their
                // loaded value.
                if (completeStates.ContainsKey(compEvt.CompetitionEventId))
                {
                    compEvt.AllRidesComplete = completeStates[compEvt.CompetitionEventId];
                }

                // Configuration is kept per event and rodeo, so several competition events of the
                // same event read the same row.
                var eventConfig = uow.EventConfigurations
                    .Where(b => b.EventId == compEvt.EventId && b.RodeoId == compEvt.RodeoId)
                    .ToList()
                    .FirstOrDefault();

                // A missing configuration ends the whole method, so neither the aggregate nor the
                // all around runs for any event in the batch, even though the batch is already
                // marked complete.
                if (eventConfig == null)
                {
                    return;
                }

                // The average is ruled out when the event has none, when the go type is unknown or
                // a result round, or for a short go whose event does not count short gos. Example:
                // a Short go with AverageIncludesShortGos false turns the flag off, while the same
                // go with it true leaves it on.
                if (!eventConfig.HasAverage
                    || compEvt.GoType == GoType.Unknown
                    || compEvt.GoType == GoType.ResultRd
                    || (compEvt.GoType == GoType.Short && !eventConfig.AverageIncludesShortGos))
                {
                    recalculateAverage = false;
                }
            }

            if (recalculateAverage)
            {
                await CalcRodeoEventAggregate(rodeoId, relatedEventIds);
            }

            // Checks every competition event of the rodeo, not only this batch; an empty set also
            // passes AllAsync, and the all around then runs.
            if (await UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId).AllAsync(c => c.AllRidesComplete))
            {
                await CalcAllAround(rodeoId, true, true, 2);
            }
        }

        #region private methods

        /// <summary>
        /// Gets a list of all the CompetitionEvents that are related to a particular Event.
        /// </summary>
        /// <param name="compEvt">The CompetitionEvents to get related competition events for.</param>
        /// <returns></returns>
        private async Task<List<CompetitionEvent>> GetRelatedCompEvts(CompetitionEvent compEvt, EventConfiguration eventConfig, bool useBrackets)
        {
            // A final go or a Re_calc payoff stands alone and returns just the given competition
            // event without a query. Otherwise the result is every competition event of the same
            // rodeo, event and go number, narrowed to the same bracket when useBrackets is set.
            var hmdUow = UnitOfWork;
            System.Collections.Generic.List<Jalranor.SecretarySystem.Data.Local.Entity.CompetitionEvent> compEvts = new List<CompetitionEvent>();
            if (compEvt.GoType == GoType.Final || eventConfig.PayoffActionEnum == PayoffAction.Re_calc)
            {
                compEvts.Add(compEvt);
            }
            else
            {
                var rodeoCompEvts = hmdUow.CompetitionEvents.Where(a => a.RodeoId == compEvt.RodeoId && a.EventId == compEvt.EventId && a.GoNumber == compEvt.GoNumber);

                if (useBrackets)
                {
                    rodeoCompEvts = rodeoCompEvts.Where(s => s.BracketId == compEvt.BracketId);
                }

                compEvts = await rodeoCompEvts.ToListAsync();
            }
            return compEvts;
        }

        /// <summary>
        /// Calculates the Aggregate and updates the Aggregate, AggregateAverage and Place.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="eventIds"></param>
        /// <param name="saveData"></param>
        /// <returns></returns>
        public async Task<List<AggregateData>> CalcRodeoEventAggregate(int rodeoId, List<EventIds> eventIds, bool saveData = true)
        {
            var uow = UnitOfWork;
            // Without any of the four sets the calculation cannot run, so an empty list comes back
            // and nothing is cleared or saved.
            if (uow?.AggregateData == null ||
                uow?.Rides == null ||
                uow?.CompetitionEvents == null ||
                uow?.EventEntries == null)
            {
                return new List<AggregateData>();
            }

            var overallStopwatch = Stopwatch.StartNew();
            LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Started, RodeoId={rodeoId}, EventCount={eventIds.Count}, SaveData={saveData}", rodeoId);

            IEventConfigurationService eventConfigurationService = this.EventConfigurationService;

            bool timedEvent = false;
            var aggDatasList = new List<AggregateData>();

            // Automatic change detection is off during the ride loop; changes are detected by hand
            // before the save below.
            if (uow.Configuration != null)
                uow.Configuration.AutoDetectChangesEnabled = false;

            // Each event id is handled on its own: its rows are built in their own dictionary and
            // join the shared result list only after placing.
            foreach (var id in eventIds)
            {
                var eventStopwatch = Stopwatch.StartNew();
                LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Processing EventId={id}", rodeoId);

                try
                {
                    // Keyed by member id; only members with an eligible qualified ride get an
                    // entry.
                    Dictionary<int, AggregateData> aggDatas = new Dictionary<int, AggregateData>();

                    var stepStopwatch = Stopwatch.StartNew();
                    var eventConfig = await eventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, id);
                    LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - GetEventConfig completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);

                    // An event without configuration is skipped, and its stored aggregate rows are
                    // left in place.
                    if (eventConfig == null)
                    {
                        LoggerService.Instance.Warn($"No EventConfig for Rodeo {rodeoId}, Event {id}");
                        continue;
                    }

                    var avgIncludesShort = eventConfig.AverageIncludesShortGos;
                    stepStopwatch.Restart();
                    var competitionEvents = await CompEventService.GetByEventRodeo(rodeoId, new List<EventIds> { id }, avgIncludesShort, false);
                    LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - GetByEventRodeo completed in {stepStopwatch.ElapsedMilliseconds}ms, CompEventCount={(competitionEvents?.Count ?? 0)}", rodeoId);

                    if (competitionEvents != null && competitionEvents.Any())
                    {
                        // Sorted by go number so the first entry, whose Event gives the event type
                        // below, is the lowest go.
                        competitionEvents = competitionEvents.OrderBy(g => g.GoNumber).ToList();
                        // Worked out once for the event and stamped on every row built from its
                        // rides.
                        var aggComplete = await IsAggregateComplete(competitionEvents.Select(e => e.CompetitionEventId).ToList());

                        // Without a loaded Event the event type is unknown, so the event is
                        // skipped before anything of it is cleared.
                        if (competitionEvents[0].Event == null)
                        {
                            LoggerService.Instance.Warn($"CompetitionEvent {competitionEvents[0].CompetitionEventId} still has null Event for Rodeo {rodeoId}, Event {id}");
                            continue;
                        }

                        // Timed events sum TotalTime, with a missing time counting as 0, while
                        // other events sum TotalScore.
                        timedEvent = competitionEvents[0].Event.EventType == EventType.Timed;

                        stepStopwatch.Restart();
                        var eventEntries = await EventEntryService.GetByCompetitionEvent(competitionEvents, false);
                        var eventEntryIds = eventEntries.Select(x => x.EventEntryId).ToList();
                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - GetByCompetitionEvent completed in {stepStopwatch.ElapsedMilliseconds}ms, EventEntryCount={eventEntries.Count}", rodeoId);

                        stepStopwatch.Restart();
                        // Rides of all the event's entries are read without tracking, since they
                        // are only read here.
                        var rideResults = await uow.Rides
                            .Where(r => eventEntryIds.Contains((int)r.EventEntryId))
                            .AsNoTracking()
                            .ToListAsync();
                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Load RideResults completed in {stepStopwatch.ElapsedMilliseconds}ms, RideResultCount={rideResults.Count}", rodeoId);

                        // Saving first clears this event's stored rows; the count taken beforehand
                        // only feeds the log.
                        if (saveData)
                        {
                            stepStopwatch.Restart();
                            var existingAggregateCount = await uow.AggregateData.CountAsync(x => x.RodeoId == rodeoId && x.EventId == id);
                            LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Clearing started, RodeoId={rodeoId}, EventId={id}, ExistingAggregateRecordCount={existingAggregateCount}", rodeoId);
                            await AggDataService.ClearAggData(rodeoId, id);
                            LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Clearing completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
                        }

                        // Load eligibility cache to avoid N+1 queries during ride processing
                        stepStopwatch.Restart();
                        // Eligibility for every member who rode is read once, and each ride is
                        // then checked against this cache instead of the database.
                        var eligibilityCache = await AggDataService.LoadEligibilityCache(
                            uow,
                            new List<int> { rodeoId },
                            rideResults.Select(r => r.MemberId).Distinct().ToList(),
                            competitionEvents.Select(c => c.EventId).Distinct().ToList());
                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - LoadEligibilityCache completed in {stepStopwatch.ElapsedMilliseconds}ms, MemberCount={rideResults.Select(r => r.MemberId).Distinct().Count()}", rodeoId);

                        stepStopwatch.Restart();
                        int qualifiedRideCount = 0;
                        int eligibilityCheckCount = 0;
                        // Rides are visited in the order the query returns them. A member's row is
                        // created by their first qualified ride that is eligible, so rides before
                        // that row exists are not counted.
                        foreach (var rideResult in rideResults)
                        {
                            AggregateData aggData = null;
                            if (aggDatas.TryGetValue(rideResult.MemberId, out var retrievedAggData))
                            {
                                aggData = retrievedAggData;
                            }
                            // Once a row exists, every ride that has a ride adds its time or
                            // score, but only qualified rides raise NumberScores. Example for a
                            // timed event: qualified 5.2 then qualified 4.8 gives NumberScores 2
                            // and SummaryScore 10.0.
                            if (aggData != null && rideResult.HasRide())
                            {
                                aggData.AggregateComplete = aggComplete;
                                if (rideResult.QualifedRide())
                                {
                                    aggData.NumberScores = aggData.NumberScores + 1;
                                    qualifiedRideCount++;
                                }
                                aggData.SummaryScore = aggData.SummaryScore + (timedEvent ? (rideResult.TotalTime ?? 0) : rideResult.TotalScore);

                                // Eligibility is rechecked on each ride and overwritten, so the
                                // row keeps the result of the member's latest ride; a row that
                                // turns ineligible stays in the dictionary.
                                aggData.EligibleForAggregate = AggDataService.IsEligibleFromCache(rodeoId, id, rideResult.MemberId, rideResult, eligibilityCache);
                                eligibilityCheckCount++;
                            }
                            if (aggData == null && rideResult.QualifedRide())
                            {
                                qualifiedRideCount++;
                                aggData = new AggregateData
                                {
                                    NumberScores = 1,
                                    SummaryScore = timedEvent ? (rideResult.TotalTime ?? 0) : rideResult.TotalScore,
                                    AggregateComplete = aggComplete,
                                    MemberId = rideResult.MemberId,
                                    RodeoId = rideResult.RodeoId,
                                    EventId = id,
                                    EligibleForAggregate = AggDataService.IsEligibleFromCache(rodeoId, id, rideResult.MemberId, rideResult, eligibilityCache)
                                };

                                // An ineligible member is left out, so a later qualified ride of
                                // theirs starts again with a fresh row counting 1.
                                if (aggData.EligibleForAggregate)
                                {
                                    aggDatas.Add(rideResult.MemberId, aggData);
                                }
                            }
                        }
                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Ride processing completed in {stepStopwatch.ElapsedMilliseconds}ms, QualifiedRides={qualifiedRideCount}, EligibilityChecks={eligibilityCheckCount}, UniqueMembers={aggDatas.Count}", rodeoId);

                        stepStopwatch.Restart();
                        // Needed because automatic detection is off; the save then commits
                        // whatever the unit of work is tracking, whether or not saveData is set.
                        if (uow.ChangeTracker != null)
                            uow.ChangeTracker.DetectChanges();
                        await uow.SaveChangesAsync();
                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - SaveChanges completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);

                        if (uow.Configuration != null)
                            uow.Configuration.AutoDetectChangesEnabled = true;

                        stepStopwatch.Restart();
                        // Places are assigned to this event's rows alone, before the judge-set
                        // division below, so each event is ranked separately.
                        var aggResults = CalcAggPlaces(aggDatas.Values.ToList(), timedEvent);
                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - CalcAggPlaces completed in {stepStopwatch.ElapsedMilliseconds}ms, AggregateRecordCount={aggResults.Count}", rodeoId);
                        aggDatasList.AddRange(aggResults);

                        LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Event {id} processing completed in {eventStopwatch.ElapsedMilliseconds}ms", rodeoId);
                    }
                }
                catch (Exception ex)
                {
                    // Logged with rodeo and event, then rethrown; later events are not processed,
                    // and no new rows are created even for events already cleared.
                    LoggerService.Instance.Error(ex, $"Error in CalcRodeoEventAggregate for Rodeo {rodeoId}, Event {id}");
                    throw;
                }
            }

            // judge sets... average includes both judges so need to divide by number of judges 
            if (saveData)
            {
                // Rows are grouped by event because the judge-set count comes from each event's
                // configuration; the division happens only on the saving path, so rows returned
                // with saveData false keep undivided values.
                var saveStopwatch = Stopwatch.StartNew();
                foreach (var eventGroup in aggDatasList.GroupBy(a => a.EventId).ToList())
                {
                var eventConfigs = await eventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, eventGroup.Key);
                if (eventConfigs != null && eventConfigs.LeftRightJudgesSets > 1)
                {
                    foreach (var aggregateData in eventGroup)
                    {
                        // Example with two judge sets: NumberScores 4 and SummaryScore 300 become
                        // 2 and 150.
                        aggregateData.NumberScores = aggregateData.NumberScores / eventConfigs.LeftRightJudgesSets;
                        aggregateData.SummaryScore = aggregateData.SummaryScore / eventConfigs.LeftRightJudgesSets;
                    }
                    LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Score adjustment completed for {eventConfigs.LeftRightJudgesSets} judge sets", rodeoId);
                }
                }

                LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - Creating aggregate data, RecordCount={aggDatasList.Count}", rodeoId);
                // All events' new rows are created together, only after every event has been
                // cleared and processed.
                await AggDataService.CreateAggData(aggDatasList);
                LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - CreateAggData completed in {saveStopwatch.ElapsedMilliseconds}ms", rodeoId);
            }

            overallStopwatch.Stop();
            LoggerService.Instance.Info($"PERF: CalcRodeoEventAggregate - TOTAL COMPLETED in {overallStopwatch.ElapsedMilliseconds}ms, TotalAggregateRecords={aggDatasList.Count}", rodeoId);

            // Holds the placed rows of every processed event; it is empty when no member had an
            // eligible qualified ride.
            return aggDatasList;
        }
        #endregion private methods
    }
}
