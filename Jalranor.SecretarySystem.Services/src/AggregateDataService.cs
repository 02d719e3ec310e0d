/*
 * Reads and writes AggregateData records for a rodeo and event, and decides whether a member can
 * still be counted in aggregate standings. Eligibility is checked in two ways that apply the same
 * rules. IsEligible queries the database on each call, while LoadEligibilityCache runs up to five
 * bulk queries once so that IsEligibleFromCache can answer from the EligibilityCache in memory. A
 * member fails when they have a turnout in the event, when they are on more than one team entered
 * in the rodeo, or, in XBulls rodeos, when a long-go ride has another NoDecision long-go ride
 * beside it. The write side creates aggregates in one save, deletes them per rodeo and event with
 * one SQL statement, and stores payoff money edited by callers.
 */
using Caliburn.Micro;
using Jalranor.Common.Data;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Services
{
    public class AggregateDataService : ServiceBase, IAggregateDataService
    {
        public Task<List<AggregateData>> GetAggregates(int rodeoId, EventIds eventId, bool isWhatIf)
        {
            // With isWhatIf set, incomplete aggregates are returned as well. Otherwise only
            // records with AggregateComplete are returned. The member comes along for the names
            // the callers show.
            return UnitOfWork.AggregateData.Include(a => a.Member).Where(a => a.EventId == eventId && a.RodeoId == rodeoId && (a.AggregateComplete || isWhatIf)).ToListAsync();
        }

        /// <summary>
        /// Passes a null ride result, so the XBulls go-round rule is skipped and only the turnout
        /// and team rules apply.
        /// </summary>
        public Task<bool> IsEligible(int rodeoId, EventIds eventId, int memberId)
        {
            return IsEligible(rodeoId, eventId, memberId, null);
        }

        /// <summary>
        /// The rules run in order and the first one that fails returns false. A member who passes
        /// them all, or whose ride result has no CompetitionEvent, is eligible.
        /// </summary>
        public async Task<bool> IsEligible(int rodeoId, EventIds eventId, int memberId, RideResult rideResult)
        {
            ISecretarySystemUnitOfWork uow = UnitOfWork;
            // Any entry of this member in this rodeo and event that carries a turnout code makes
            // the member ineligible at once, before the team queries run.
            if (await uow.EventEntries.AnyAsync(x => x.MemberId == memberId && x.TurnoutCodeId != null && x.RodeoId == rodeoId && x.CompetitionEvent.EventId == eventId)) return false;
            // Team ids of every entry in the rodeo, across all events, since only the rodeo filter
            // is applied here.
            List<int> currentEntryTeamIds = await uow.EventEntries.Where(ee => ee.RodeoId == rodeoId && ee.TeamId != null).Select(ee => ee.TeamId.Value).Distinct().ToListAsync();
            // The member's teams in this event only, limited to member rows whose own RodeoId is
            // this rodeo.
            List<int> memberTeams = await uow.TeamMembers.Where(tm => tm.MemberId == memberId && tm.Member.RodeoId == rodeoId && tm.EventId == eventId).Select(tm => tm.TeamId).Distinct().ToListAsync();

            // Intersect yields distinct ids, so this counts the entered teams the member is on.
            // Example: entered teams {4, 7, 9} and member teams {7, 9} give 2, so the member is
            // ineligible, while member teams {7} give 1 and pass.
            if (currentEntryTeamIds.Intersect(memberTeams).Count() > 1) return false;

            if(rideResult?.CompetitionEvent != null)
            {
                // Null when the rodeo row is missing or has no type; either way the XBulls rule
                // below is skipped.
                RodeoTypeIds? rodeo = await uow.Rodeos.Where(r => r.RodeoId == rodeoId).Select(r => r.RodeoTypeId).FirstOrDefaultAsync();
                // An XBulls bareback go-round counts as 1 go-round
                if (rodeo != null && rodeo == RodeoTypeIds.XBulls && rideResult.CompetitionEvent.GoType == GoType.LongGo)
                {
                    // Looks for another NoDecision ride by this member in any long-go event of the
                    // rodeo, leaving out the ride being checked. One such ride makes this ride
                    // ineligible. Example: ride results 12 and 15 both qualify and 12 is checked,
                    // so 15 is found and false is returned.
                    bool LinkedRidesExist = await UnitOfWork.Rides.Where(r => r.RodeoId == rodeoId && r.MemberId == memberId && r.RideResultId != rideResult.RideResultId && r.RideCodeId == RideCodeIds.NoDecision && r.CompetitionEvent.GoType == GoType.LongGo).AnyAsync();
                    return !LinkedRidesExist;
                }
            }
            return true;
        }
        // Loads all eligibility data for the given rodeos in bulk
        public async Task<EligibilityCache> LoadEligibilityCache(ISecretarySystemUnitOfWork uow, List<int> rodeoIds, List<int> memberIds, List<EventIds> eventIds)
        {
            // Every query uses the uow passed in, not the inherited UnitOfWork, and AsNoTracking,
            // so nothing loaded here is tracked for saving. Each list filters with Contains, so an
            // empty list yields empty results for the queries it filters.
            EligibilityCache cache = new EligibilityCache();
            Stopwatch stopwatch = Stopwatch.StartNew();

            // Load all EventEntries (teams) for all rodeos - filtered once, used repeatedly
            cache.RodeoTeamEntries = await uow.EventEntries.AsNoTracking()
                .Where(x => rodeoIds.Contains(x.RodeoId) && x.TeamId.HasValue)
                .GroupBy(x => x.RodeoId)
                .ToDictionaryAsync(g => g.Key, g => g.Select(e => e.TeamId.Value).Distinct().ToList());

            // Logs carry the first rodeo id, or 0 when rodeoIds is empty. The stopwatch is
            // restarted after each query, so each figure covers one query only.
            LoggerService.Instance.Info($"PERF: LoadEligibilityCache - Query 1 (RodeoTeamEntries) completed in {stopwatch.ElapsedMilliseconds}ms, Count={cache.RodeoTeamEntries.Sum(x => x.Value.Count)}", rodeoIds.FirstOrDefault());
            stopwatch.Restart();

            // Load all TeamMembers for the filtered member-event-rodeo combos
            cache.MemberTeams = await uow.TeamMembers.AsNoTracking()
                .Where(x => memberIds.Contains(x.MemberId) &&
                         rodeoIds.Contains(x.Member.RodeoId) &&
                         eventIds.Contains(x.EventId))
                .GroupBy(x => new { x.MemberId, x.EventId })
                .ToDictionaryAsync(g => (g.Key.MemberId, g.Key.EventId), g => g.Select(tm => tm.TeamId).Distinct().ToList());

            // The key holds member and event but not rodeo, so for one member and event the teams
            // from all listed rodeos are merged into one list.
            LoggerService.Instance.Info($"PERF: LoadEligibilityCache - Query 2 (MemberTeams) completed in {stopwatch.ElapsedMilliseconds}ms, Count={cache.MemberTeams.Count}", rodeoIds.FirstOrDefault());
            stopwatch.Restart();

            // Load Rodeo types for determining go-round logic
            cache.RodeoTypes = await uow.Rodeos.AsNoTracking()
                .Where(x => rodeoIds.Contains(x.RodeoId))
                .ToDictionaryAsync(r => r.RodeoId, r => r.RodeoTypeId);

            // Rodeos not found in the database are absent from this dictionary, and
            // IsEligibleFromCache then skips the XBulls rule for them.
            LoggerService.Instance.Info($"PERF: LoadEligibilityCache - Query 3 (RodeoTypes) completed in {stopwatch.ElapsedMilliseconds}ms, Count={cache.RodeoTypes.Count}", rodeoIds.FirstOrDefault());
            // The turnout query selects an anonymous type and turns it into value tuples only
            // after ToListAsync, because C# expression trees cannot contain tuple literals. The
            // HashSet then allows lookups by (rodeo, member, event).
            stopwatch.Restart();

            // Load all turnout data
            cache.Turnouts = (await uow.EventEntries.AsNoTracking()
                .Where(x =>
                    rodeoIds.Contains(x.RodeoId) &&
                    x.TurnoutCodeId.HasValue
                )
                .Select(x => new
                {
                    x.RodeoId,
                    x.MemberId,
                    x.CompetitionEvent.EventId
                })
                .ToListAsync())
                .Select(x => (x.RodeoId, x.MemberId, x.EventId))
                .ToHashSet();

            LoggerService.Instance.Info($"PERF: LoadEligibilityCache - Query 4 (Turnouts) completed in {stopwatch.ElapsedMilliseconds}ms, Count={cache.Turnouts.Count}", rodeoIds.FirstOrDefault());
            // With no XBulls rodeo listed, QualifiedRideResults is not set here. For a cache built
            // here, IsEligibleFromCache reads it only for XBulls rodeos, so it never reaches the
            // unset value. Rides are grouped by rodeo and member but not by event, matching the
            // rodeo-wide search in IsEligible.
            stopwatch.Restart();

            // Only XBulls rodeos need linked ride analysis
            if (cache.RodeoTypes.ContainsValue(RodeoTypeIds.XBulls))
            {
                // Only load rides with NoDecision RideCode for go-round analysis
                cache.QualifiedRideResults = await uow.Rides.AsNoTracking()
                    .Where(x => rodeoIds.Contains(x.RodeoId) && 
                             memberIds.Contains(x.MemberId) &&
                             x.RideCodeId == RideCodeIds.NoDecision &&
                             x.CompetitionEvent.GoType == GoType.LongGo)
                    .GroupBy(x => new { x.RodeoId, x.MemberId })
                    .ToDictionaryAsync(g => (g.Key.RodeoId, g.Key.MemberId), g => g.Select(r => r.RideResultId).ToList());

                // Count is the number of (rodeo, member) groups, not the number of rides.
                LoggerService.Instance.Info($"PERF: LoadEligibilityCache - Query 5 (QualifiedRides) completed in {stopwatch.ElapsedMilliseconds}ms, Count={cache.QualifiedRideResults.Count}", rodeoIds.FirstOrDefault());
            }
            else
            {
                LoggerService.Instance.Info($"PERF: LoadEligibilityCache - Query 5 (QualifiedRides) skipped (no XBulls rodeos)", rodeoIds.FirstOrDefault());
            }

            return cache;
        }

        // Eligibility check that works from the preloaded cache
        public bool IsEligibleFromCache(int rodeoId, EventIds eventId, int memberId, RideResult rideResult, EligibilityCache cache)
        {
            // Check for existing turnout
            if (cache.Turnouts.Contains((rodeoId, memberId, eventId))) return false;

            // Check team eligibility
            List<int> currentEntryTeamIds = cache.RodeoTeamEntries.ContainsKey(rodeoId) 
                ? cache.RodeoTeamEntries[rodeoId] 
                : new List<int>();
                
            // MemberTeams is keyed by member and event, so only the member's teams in this event
            // count, as in the per-event query in IsEligible.
            List<int> memberTeams = cache.MemberTeams.ContainsKey((memberId, eventId)) 
                ? cache.MemberTeams[(memberId, eventId)] 
                : new List<int>();

            // A rodeo with no cached entries, or a member with no cached teams in this event,
            // gives an empty list above, so the count is 0 and the team rule passes.
            if (currentEntryTeamIds.Intersect(memberTeams).Count() > 1) 
            {
                // Check if member is in multiple teams
                int distinctTeams = cache.RodeoTeamEntries.ContainsKey(rodeoId) 
                    ? cache.RodeoTeamEntries[rodeoId].Where(teamId => memberTeams.Contains(teamId)).Distinct().Count()
                    : 0;
                // Counts the rodeo's entered teams that appear in the member's teams. More than
                // one makes the member ineligible, as in IsEligible.
                if (distinctTeams > 1) return false;
            }

            // Check go-round linking for XBulls rodeos
            if (rideResult?.CompetitionEvent?.GoType == GoType.LongGo && 
                cache.RodeoTypes.TryGetValue(rodeoId, out RodeoTypeIds? rodeoType) && 
                rodeoType == RodeoTypeIds.XBulls)
            {
                // Check if this member has any other qualified rides in the same go-round
                var otherQualifiedRides = (cache.QualifiedRideResults.GetValueOrDefault((rodeoId, memberId)) ?? new List<int>())
                    .Where(rid => rid != rideResult.RideResultId);
                
                // GoType is checked before the rodeo type, and a rodeo missing from RodeoTypes
                // skips the rule. A (rodeo, member) pair with no qualifying rides becomes an empty
                // list and passes. Example: cached ids [12, 15] with ride 12 checked leave [15]
                // and return false, while [12] alone leaves nothing.
                if (otherQualifiedRides.Any()) return false;
            }

            return true;
        }
        /// <summary>
        /// Copies PayoffMoney, GroundMoney and WhatIfMoney from each model onto the stored row with
        /// the same AggregateDataId. Models whose id has no stored row are ignored.
        /// </summary>
        public async Task SaveAveragePayoffsAsync(List<AggregateDataPayoffModel> list)
        {
            LoggerService.Instance.Audit("Saving Average payoffs");
            ISecretarySystemUnitOfWork uow = UnitOfWork;
            IEnumerable<int> ids = list.Select(a => a.AggregateDataId);
            foreach (AggregateData entity in await uow.AggregateData.Where(a => ids.Contains(a.AggregateDataId)).ToListAsync())
            {
                // Single throws if the list holds two models with this id, so duplicate ids fail
                // before anything is saved.
                AggregateDataPayoffModel model = list.Single(a => a.AggregateDataId == entity.AggregateDataId);
                entity.PayoffMoney = model.PayoffMoney;
                entity.GroundMoney = model.GroundMoney;
                entity.WhatIfMoney = model.WhatIfMoney;
            }
            // All changed rows were loaded through this unit of work, so this one save writes them
            // together.
            await uow.SaveChangesAsync();
        }
        /// <summary>
        /// Despite the plural name, takes a single nullable competition event id and first looks up
        /// its EventId. If no competition event matches, eventIds is empty and an empty list is
        /// returned.
        /// </summary>
        public async Task<List<AggregateDataPayoffModel>> GetAggregateDataForCompetitionEvents(int rodeoId, int? inputCompetitionEventIds)
        {
            LoggerService.Instance.Audit($"Getting aggregate data for competition events", rodeoId);
            List<EventIds> eventIds = await UnitOfWork.CompetitionEvents
                .Where(c => inputCompetitionEventIds == c.CompetitionEventId)
                .Select(c => c.EventId)
                .Distinct()
                .ToListAsync();
            // Copy runs in memory after ToListAsync, turning each stored row into a payoff model.
            return (await UnitOfWork.AggregateData
                .Where(a => a.RodeoId == rodeoId && eventIds.Contains(a.EventId))
                .ToListAsync())
                .Select(a => a.Copy<AggregateData, AggregateDataPayoffModel>(true))
                .ToList();
        }
        /// <summary>
        /// Uses the same single-id event lookup as GetAggregateDataForCompetitionEvents, applied to
        /// AddedWinnings rows.
        /// </summary>
        public async Task<List<AddedWinningsModel>> GetAddedWinningsForCompetitionEvents(int rodeoId, int? inputCompetitionEventIds)
        {
            LoggerService.Instance.Audit($"Getting added money for competition events", rodeoId);
            List<EventIds> eventIds = await UnitOfWork.CompetitionEvents
                .Where(c => inputCompetitionEventIds == c.CompetitionEventId)
                .Select(c => c.EventId)
                .Distinct()
                .ToListAsync();
            // A row with no EventId is compared as (EventIds)0, so it is returned only when 0 is
            // among the looked-up event ids.
            return (await UnitOfWork.AddedWinnings
                .Where(a => a.RodeoId == rodeoId && eventIds.Contains(a.EventId ?? (EventIds)0))
                .ToListAsync())
                .Select(a => a.Copy<AddedWinnings, AddedWinningsModel>(true))
                .ToList();
        }
        /// <summary>
        /// Adds all records with one AddRange and writes them in one SaveChangesAsync. A null or
        /// empty list returns after logging, without touching the unit of work.
        /// </summary>
        public async Task CreateAggData(List<AggregateData> aggData)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // The rodeo and event in the logs come from the first record only, with 0 and the
            // default EventIds when there is none. Records for other rodeos are still saved.
            int rodeoId = aggData?.FirstOrDefault()?.RodeoId ?? 0;
            EventIds eventId = aggData?.FirstOrDefault()?.EventId ?? default(EventIds);
            
            LoggerService.Instance.Info($"PERF: CreateAggData - Started, RodeoId={rodeoId}, EventId={eventId}, RecordCount={aggData?.Count ?? 0}", rodeoId);
            LoggerService.Instance.Audit($"Creating Aggregate Data");
            
            if (aggData == null || !aggData.Any())
            {
                LoggerService.Instance.Info($"PERF: CreateAggData - No data to create, completed in {stopwatch.ElapsedMilliseconds}ms", rodeoId);
                return;
            }

            ISecretarySystemUnitOfWork uow = UnitOfWork;
            
            // Use AddRange instead of individual Add calls for better performance
            var stepStopwatch = System.Diagnostics.Stopwatch.StartNew();
            uow.AggregateData.AddRange(aggData);
            LoggerService.Instance.Info($"PERF: CreateAggData - AddRange completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
            
            stepStopwatch.Restart();
            await uow.SaveChangesAsync();
            LoggerService.Instance.Info($"PERF: CreateAggData - SaveChanges completed in {stepStopwatch.ElapsedMilliseconds}ms, RecordsCreated={aggData.Count}", rodeoId);
            
            stopwatch.Stop();
            LoggerService.Instance.Info($"PERF: CreateAggData - TOTAL COMPLETED in {stopwatch.ElapsedMilliseconds}ms", rodeoId);
        }
        /// <summary>
        /// Removes every AggregateData row for the rodeo and event in one statement rather than
        /// loading the rows first. deletedCount is used only for the log.
        /// </summary>
        public async Task ClearAggData(int rodeoId, EventIds eventId)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            LoggerService.Instance.Info($"PERF: ClearAggData - Started, RodeoId={rodeoId}, EventId={eventId}", rodeoId);
            LoggerService.Instance.Audit($"Clearing Aggregate Data", rodeoId);
            
            // Use a direct SQL delete instead of EF change tracking
            ISecretarySystemUnitOfWork uow = UnitOfWork;
            
            var stepStopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Values bind by position to @p0 and @p1, and the event enum is passed as its int
            // value.
            int deletedCount = await uow.ExecuteSqlCommandAsync(
                "DELETE FROM AggregateData WHERE RodeoId = @p0 AND EventId = @p1",
                rodeoId, (int)eventId);
            LoggerService.Instance.Info($"PERF: ClearAggData - Direct SQL DELETE completed in {stepStopwatch.ElapsedMilliseconds}ms, RecordsDeleted={deletedCount}", rodeoId);
            
            stopwatch.Stop();
            LoggerService.Instance.Info($"PERF: ClearAggData - TOTAL COMPLETED in {stopwatch.ElapsedMilliseconds}ms", rodeoId);
        }
    }
}
