/*
 * Computes and stores standings: it ranks per-member aggregate rows and ride results into places,
 * saves aggregate rows per event, and reads standings, entry counts and completion state for
 * competition events. Aggregate saving runs event by event, and each event's stored rows are
 * cleared before its new rows are created. Both ranking helpers give tied values the same place
 * and skip the places the tie uses up. The related-event queries first widen one competition event
 * id into its related ids through GetRelatedCompEvts, then query rides or entries for that whole
 * set.
 */
namespace Jalranor.SecretarySystem.Services
{
    using Contracts;
    using Data.Local.Entity;
    using Models;
    using Jalranor.Common.Util;
    using Jalranor.Common.Enum;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class StandingsService : ServiceBase, IStandingsService
    {
        /// <summary>
        /// Replaces stored aggregate rows for each listed event with the rows in aggregateData
        /// whose EventId matches it. Events with no matching rows are skipped and their stored rows
        /// are left unchanged.
        /// </summary>
        public async Task SaveAggregateDataOnly(int rodeoId, List<EventIds> eventIds, List<AggregateData> aggregateData)
        {
            var totalStopwatch = System.Diagnostics.Stopwatch.StartNew();
            Log.Info($"PERF: SaveAggregateDataOnly - Starting for RodeoId={rodeoId}, EventIds={string.Join(",", eventIds)}, RecordCount={aggregateData.Count}", rodeoId);
            
            try
            {
                // Process each event's aggregate data
                foreach (var id in eventIds)
                {
                    var eventStopwatch = System.Diagnostics.Stopwatch.StartNew();
                    var eventAggData = aggregateData.Where(a => a.EventId == id).ToList();
                    
                    if (!eventAggData.Any())
                    {
                        Log.Info($"PERF: SaveAggregateDataOnly - No data for EventId={id}, skipping", rodeoId);
                        continue;
                    }

                    // Clear existing data for this event
                    var stepStopwatch = System.Diagnostics.Stopwatch.StartNew();
                    // This count only feeds the log line below. It has no effect on what gets
                    // cleared or saved.
                    var existingCount = await UnitOfWork.AggregateData.CountAsync(x => x.RodeoId == rodeoId && x.EventId == id);
                    Log.Info($"PERF: SaveAggregateDataOnly - Clearing started, RodeoId={rodeoId}, EventId={id}, ExistingAggregateRecordCount={existingCount}", rodeoId);
                    // Clearing comes before creating, so a rerun for the same event replaces its
                    // rows instead of adding a second set.
                    await AggDataService.ClearAggData(rodeoId, id);
                    Log.Info($"PERF: SaveAggregateDataOnly - Clearing completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
                    
                    // Handle left-right judges scoring
                    stepStopwatch = System.Diagnostics.Stopwatch.StartNew();
                    var evtConfig = await EventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, id);
                    // With several left-right judge sets, each judge set counts as a separate
                    // score. Dividing brings totals back to one set: SummaryScore 170 and
                    // NumberScores 4 with 2 sets become 85 and 2. The division builds new objects,
                    // so the caller's items keep their original values.
                    if (evtConfig != null && evtConfig.LeftRightJudgesSets > 1)
                    {
                        eventAggData = eventAggData.Select(item => new AggregateData
                        {
                            AggregateComplete = item.AggregateComplete,
                            AggregateDataId = item.AggregateDataId,
                            Place = item.Place,
                            EligibleForAggregate = item.EligibleForAggregate,
                            EventId = item.EventId,
                            MemberId = item.MemberId,
                            NumberScores = item.NumberScores / evtConfig.LeftRightJudgesSets,
                            RodeoId = item.RodeoId,
                            SummaryScore = item.SummaryScore / evtConfig.LeftRightJudgesSets
                        }).ToList();
                        Log.Info($"PERF: SaveAggregateDataOnly - Score adjustment completed for {evtConfig.LeftRightJudgesSets} judge sets in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
                    }

                    // Create aggregate data records
                    stepStopwatch = System.Diagnostics.Stopwatch.StartNew();
                    Log.Info($"PERF: SaveAggregateDataOnly - Creating aggregate data, RecordCount={eventAggData.Count}", rodeoId);
                    await AggDataService.CreateAggData(eventAggData);
                    Log.Info($"PERF: SaveAggregateDataOnly - CreateAggData completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
                    
                    Log.Info($"PERF: SaveAggregateDataOnly - Event {id} completed in {eventStopwatch.ElapsedMilliseconds}ms", rodeoId);
                }
                
                totalStopwatch.Stop();
                Log.Info($"PERF: SaveAggregateDataOnly - TOTAL COMPLETED in {totalStopwatch.ElapsedMilliseconds}ms", rodeoId);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown. Events that finished before the failure are
                // not rolled back here.
                Log.Error(ex, $"Error in SaveAggregateDataOnly for RodeoId={rodeoId}, EventIds={string.Join(",", eventIds)}");
                throw;
            }
        }

        /// <summary>
        /// Sorts the aggregate rows and writes Place onto the same objects it returns. Eligible
        /// rows come first, then rows with more scores, then the better summary score: lowest first
        /// for timed events and highest first otherwise.
        /// </summary>
        private List<AggregateData> CalcAggPlaces(List<AggregateData> aggData, bool timedEvent)
        {
            var newAggData = new List<AggregateData>();

            var sorted = aggData.OrderByDescending(o => o.EligibleForAggregate)
                .ThenByDescending(o => o.NumberScores);

            if (timedEvent)
                sorted = sorted.ThenBy(t => t.SummaryScore);
            else
                sorted = sorted.ThenByDescending(t => t.SummaryScore);

            aggData = sorted.ToList();

            // c is the 1-based position in sorted order. place only moves up to c when the row's
            // values differ from the row before.
            var place = 1;
            var c = 0;
            var lastSummaryScore = decimal.MinusOne;
            var lastNumScores = -1;
            foreach (var data in aggData)
            {
                if (c == 0)
                    c = 1;

                var summaryScore = data.SummaryScore;
                var numScores = data.NumberScores;
                // A row ties the previous one only when both NumberScores and SummaryScore match.
                // Eligibility is not compared, so an ineligible row right after an eligible row
                // with the same values shares its place. With scores 90, 85, 85, 80 and equal
                // counts, the places are 1, 2, 2, 4.
                if (numScores != lastNumScores || summaryScore != lastSummaryScore)
                {
                    lastNumScores = numScores;
                    place = c;
                }

                data.Place = place;
                c++;
                lastSummaryScore = summaryScore;
                newAggData.Add(data);
            }

            return newAggData;
        }

        /// <summary>
        /// Expects rides already in ranking order, because no sorting happens here. A null
        /// TotalTime ranks as 0, so untimed rides tie with each other. Fills Place and the
        /// standing place, ranking value and tie count.
        /// </summary>
        private void CalcPlaces(List<RideResult> rides, bool timedEvent)
        {
            var place = 1;
            var c = 0;
            var lastResult = decimal.MinusOne;

            foreach (var ride in rides)
            {
                if (c == 0)
                    c = 1;

                var result = timedEvent ? ride.TotalTime.GetValueOrDefault() : ride.TotalScore;
                // This uses standard competition ranking: times 12.5, 12.5, 13 give places 1, 1,
                // 3.
                if (lastResult != result)
                {
                    place = c;
                }

                ride.Place = place;
                ride.StandingPlace = place;
                ride.StandingPointScore = result;
                c++;
                lastResult = result;
            }

            // Each ride's tie count is the number of rides sharing its place.
            foreach (var ride in rides)
            {
                // This runs after every place has been set. Continuing the example above, the tie
                // counts are 2, 2, 1. The cost grows with the square of the number of rides.
                ride.StandingTies = rides.Count(r => r.StandingPlace == ride.StandingPlace);
            }
        }

        /// <summary>
        /// Widens the given competition event into its related events, with brackets when the event
        /// configuration uses them. It then returns their judges-sheet-1 standings.
        /// </summary>
        public async Task<List<RideResultPayoffModel>> GetStandingsForRelatedCompetitionEvents(int? competitionEventId)
        {
            var uow = UnitOfWork;
            var standingsCmpEvts = new List<CompetitionEvent>();
            var cmpEvents = await uow.CompetitionEvents.Where(c => competitionEventId == c.CompetitionEventId).ToListAsync();

            foreach (var ce in cmpEvents)
            {
                var evt = await uow.EventConfigurations.FirstOrDefaultAsync(b => b.EventId == ce.EventId && b.RodeoId == ce.RodeoId);
                // A missing configuration returns null rather than an empty list, so callers must
                // check for null.
                if (evt == null)
                    return null;

                var standingsCmpEvt = await GetRelatedCompEvts(ce, evt, evt.UseBrackets);
                standingsCmpEvts.AddRange(standingsCmpEvt);
            }

            var competitionEventIds = standingsCmpEvts.Select(x => x.CompetitionEventId).ToList();

            return await GetStandingsForCompetitionEvents(competitionEventIds);
        }

        /// <summary>
        /// Counts entries across the related competition events, leaving out entries whose turnout
        /// code adjusts the payoff. It returns 0 when an event has no configuration.
        /// </summary>
        public async Task<int> GetEntriesForRelatedCompetitionEvents(int? competitionEventId)
        {
            var uow = UnitOfWork;
            var standingsCmpEvts = new List<CompetitionEvent>();
            var cmpEvents = uow.CompetitionEvents.Where(c => competitionEventId == c.CompetitionEventId).ToList();

            foreach (var ce in cmpEvents)
            {
                var evt = uow.EventConfigurations.Where(b => b.EventId == ce.EventId && b.RodeoId == ce.RodeoId).ToList()
                        .FirstOrDefault();
                if (evt == null)
                    return 0;
                var standingsCmpEvt = await GetRelatedCompEvts(ce, evt, evt.UseBrackets);
                standingsCmpEvts.AddRange(standingsCmpEvt);
            }

            List<int> ceIds = standingsCmpEvts.Select(x => x.CompetitionEventId).ToList();

            var refundTOs = uow.TurnoutCodes.Where(x => x.AdjustsPayoff).Select(x => x.TurnoutCodeId).ToList();


            // A null TurnoutCodeId is compared as 0, so such entries are counted unless code id 0
            // is one of the payoff-adjusting codes.
            return await UnitOfWork.EventEntries.Where(e => e.CompetitionEventId.HasValue && ceIds.Contains(e.CompetitionEventId.Value) && !refundTOs.Contains(e.TurnoutCodeId ?? 0)).CountAsync();
        }

        public async Task<List<RideResultPayoffModel>> GetStandingsForCompetitionEvents(List<int> competitionEventIds)
        {
            // Only judges sheet 1 is read, so each ride appears once no matter how many judge
            // sheets exist. Rows come back in Place order as payoff models.
            return (await UnitOfWork.Rides.Where(r => r.CompetitionEventId.HasValue && competitionEventIds.Contains(r.CompetitionEventId.Value) && r.JudgesSheetNumber == 1)
                   .OrderBy(c => c.Place)
                   .ToListAsync()).Select(r => r.Copy<RideResult, RideResultPayoffModel>(true)).ToList();
        }

        public async Task<List<RideResultPayoffModel>> GetStandingsForCompetitionEvents(List<int> competitionEventIds, int bracketId)
        {
            // This overload keeps only rides whose competition event belongs to bracketId. It
            // applies no judges-sheet filter.
            return (await UnitOfWork.Rides.Where(r =>
                    r.CompetitionEventId.HasValue && r.CompetitionEvent.BracketId == bracketId && competitionEventIds.Contains(r.CompetitionEventId.Value))
                .OrderBy(c => c.Place)
                .ToListAsync()).Select(r => r.Copy<RideResult, RideResultPayoffModel>(true)).ToList();
        }

        /// <summary>
        /// Reports whether every listed competition event has all rides complete. Events that have
        /// no entries at all are treated as done unless one of them has GoNumber 0 or 999.
        /// </summary>
        public async Task<bool> AllRidesComplete(List<int> competitionEventIds)
        {
            System.Diagnostics.Stopwatch batchStopwatch;
            // The batch update runs only for more than one id, so a single id is checked against
            // its stored flag as it is.
            if (competitionEventIds.Count > 1)
            {
                batchStopwatch = System.Diagnostics.Stopwatch.StartNew();
                await CompEventService.SetCompleteBatch(competitionEventIds);
                    Log.Info($"PERF: AllRidesComplete - SetCompleteBatch completed in {batchStopwatch.ElapsedMilliseconds}ms for {competitionEventIds.Count} events");
            }

            // AllAsync is true when no rows match, so an empty or unknown id list reports
            // complete.
            var allComplete =
                        await UnitOfWork.CompetitionEvents
                        .Where(c => competitionEventIds.Contains(c.CompetitionEventId))
                        .AllAsync(c => c.AllRidesComplete);

            if (!allComplete)
            {
                var incomplete = await UnitOfWork.CompetitionEvents
                            .Where(c => competitionEventIds.Contains(c.CompetitionEventId) && !c.AllRidesComplete)
                            .ToListAsync();

                var emptyRides = new List<bool>();
                foreach (var inc in incomplete)
                {
                    var ees = await UnitOfWork.EventEntries
                        .Where(r => r.CompetitionEventId == inc.CompetitionEventId && r.RodeoId == inc.RodeoId)
                        .ToListAsync();
                    // Each value in this list is true when that incomplete event has no entries
                    // for its rodeo.
                    emptyRides.Add(!ees.Any());
                }
                if (incomplete.Any())
                {
                    // All incomplete events have no entries. The result is false if any of them
                    // has GoNumber 0 or 999, and true otherwise.
                    if (emptyRides.TrueForAll(x => x == true))
                    {
                        // See if it is all no draws
                        if (incomplete.Any(x => x.GoNumber == 0 || x.GoNumber == 999))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            // This is reached when some incomplete event still has entries, and then it returns
            // false.
            return allComplete;
        }
    }

}
