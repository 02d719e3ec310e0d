/*
 * Reads and writes ride results through the UnitOfWork inherited from ServiceBase, using Entity
 * Framework queries over its Rides set. Lookups filter rides by rodeo, event entry, team,
 * contestant, stock, competition event or judges sheet number; most filter in SQL, but
 * GetRidesForContestant filters in memory over an optional preloaded list. Write methods add,
 * update or remove rides and set or clear day, ground and payoff money, then persist through
 * SaveChangesAsync. Write methods that query and then save read UnitOfWork into a local first, so
 * the query, the edits and the save all go through the same unit of work. Standings recalculation
 * is passed on to the injected IStandingsService. GetList and GetByCompetitionEvent return null
 * for a null or empty id list, while GetRidesForContestant and GetRidesForStock skip any filter
 * list that is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public class RideResultService : ServiceBase, IRideResultService
    {
        /// <summary>
        /// Used only by UpdateStandingsPayoff and UpdateStandingsPayoffPostTurnout.
        /// </summary>
        private IStandingsService StandingsService { get; }
       
        public RideResultService(IStandingsService standingsService)            
        {
            StandingsService = standingsService;
        }

        
        /// <summary>
        /// When the flag is true, only the Disqualified and Injured codes are returned, compared as
        /// ints against the RideCodeIds values; when false, every ride code is returned.
        /// </summary>
        public List<RideCode> GetAllRideCodes(bool filterAllExceptDQInj)
        {
            return filterAllExceptDQInj ?  UnitOfWork.RideCodes.Where(x => (int)x.RideCodeId == (int)RideCodeIds.Disqualified || 
                        (int)x.RideCodeId == (int)RideCodeIds.Injured).ToList() : 
                        UnitOfWork.RideCodes.ToList();
        }


        /// <summary>
        /// True if any ride exists for the event entry, whatever its scores or ride code.
        /// </summary>
        public async Task<bool> HasScore(int eventEntryId)
        {
            return await GetScoresQuery(eventEntryId).AnyAsync();
        }

        /// <summary>
        /// Deletes every ride of the event entry. The same unit of work builds the query, removes
        /// the rows and saves, so the removed entities belong to the context that commits them.
        /// </summary>
        public async Task RemoveScore(int eventEntryId)
        {           
            var uow = UnitOfWork;
            var query = GetScoresQuery(eventEntryId, uow);
            // The query is logged before RemoveRange runs it and marks its rows for deletion.
            Logger.Audit("Removing scores", query);

            uow.Rides.RemoveRange(query);
            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// With notTracked false, the returned ride is tracked, so a later save on that unit of
        /// work writes changes made to it.
        /// </summary>
        public RideResult Get(int id, bool notTracked)
        {
            return UnitOfWork.Rides.AsNoTrackingIf(notTracked)
                .FirstOrDefault(x => x.RideResultId == id);
        }

        /// <summary>
        /// Returns null, not an empty list, for a null or empty id list; ids with no matching row
        /// are simply missing from the result.
        /// </summary>
        public List<RideResult> GetList(List<int> ids, bool readOnly)
        {
            return ids == null || !ids.Any() ? null : UnitOfWork.Rides
                        .AsNoTrackingIf(readOnly).Where(x => ids.Contains(x.RideResultId)).ToList();
        }

        /// <summary>
        /// Returns true whenever it finishes without an exception, including for a null or empty
        /// list and when none of the ids is still in the database.
        /// </summary>
        public async Task<bool> RemoveRides(List<RideResult> rides)
        {
            if (rides != null && rides.Any())
            {
                // The audit message names the member of every ride, but only the competition event
                // id of the first ride.
                Logger.Audit($"Removing rides for members {string.Join(",", rides.Select(r => r.MemberId))} and competitionEventId {rides.First().CompetitionEventId};", rides);

                var rideIDs = rides.Select(x => x.RideResultId).ToList();

                var uow = UnitOfWork;
                // Rows are reloaded by id from this unit of work, and these are removed rather
                // than the passed-in objects. The passed-in rides therefore need not be tracked by
                // this context.
                var dbResults = uow.Rides.Where(x => rideIDs.Contains(x.RideResultId)).ToList();
                if (dbResults.Any())
                {
                    uow.Rides.RemoveRange(dbResults);
                    await uow.SaveChangesAsync();
                }
            }
            return true;
        }

        /// <summary>
        /// Passing a non-empty allRides filters that list in memory with no database call. A null
        /// or empty list loads every ride of the rodeo, with CompetitionEvent included. Each
        /// non-empty filter narrows the list further, and the filters are combined with AND.
        /// </summary>
        public async Task<List<RideResult>> GetRidesForContestant(int rodeoId, List<int> contestantIds, List<EventIds> eventIds, bool onlyCompletedRides, List<int> stockIdsFilter, List<RideResult> allRides = null)
        {
            try
            {
                if (allRides == null || !allRides.Any())
                {
                    allRides = await UnitOfWork.Rides
                        .Where(x => x.RodeoId == rodeoId).Include(x => x.CompetitionEvent).ToListAsync();
                }

                if (contestantIds != null && contestantIds.Any())
                {
                    allRides = allRides.Where(x => contestantIds.Contains(x.MemberId)).ToList();
                }

                // event ids
                if (eventIds != null && eventIds.Any())
                {
                    // A ride with no CompetitionEvent is compared as the enum value 0, so it is
                    // kept only if 0 is in eventIds.
                    allRides = allRides.Where(x => eventIds.Contains(x.CompetitionEvent?.EventId ?? 0)).ToList();
                }
                // stock ids
                if (stockIdsFilter != null && stockIdsFilter.Any())
                {
                    // Rides with no Stock object count as stock id 0. This checks the Stock
                    // navigation, not the StockId column, and the database load above does not
                    // include Stock.
                    allRides = allRides.Where(x => stockIdsFilter.Contains(x.Stock?.StockId ?? 0)).ToList();
                }

                if (onlyCompletedRides)
                {
                    // A ride with no ride code counts as 0 and is kept only when that equals
                    // RideCodeIds.Competed.
                    allRides = allRides.Where(x => (x.RideCodeId ?? 0) == RideCodeIds.Competed).ToList();
                }
                return allRides;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in GetRidesForContestant");
                throw;
            }
        }

        /// <summary>
        /// Returns every ride of the rodeo with CompetitionEvent included. Errors are logged and
        /// rethrown.
        /// </summary>
        public async Task<List<RideResult>> GetRidesForRodeo(int rodeoId)
        {
            var retvals = new List<RideResult>();
            try
            {
                retvals = await UnitOfWork.Rides.Include(x => x.CompetitionEvent).Where(x => x.RodeoId == rodeoId).ToListAsync();
               
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in GetRidesForRodeo");
                throw;
            }
            return retvals;
        }

        /// <summary>
        /// The whole filter is built as one SQL query. A null StockId counts as 0. No navigation
        /// properties are included in the returned rides.
        /// </summary>
        public async Task<List<RideResult>> GetRidesForStock(int rodeoId, List<int> stockIds, List<int> competitionEventIdsFilter)
        {
            try
            {
                var query = UnitOfWork.Rides.Where(x => x.RodeoId == rodeoId);
                // filter by stock id's
                if (stockIds != null && stockIds.Any())
                {
                    query = query.Where(x => stockIds.Contains(x.StockId ?? 0));
                }
                // filter by competitionEventIds
                if (competitionEventIdsFilter != null && competitionEventIdsFilter.Any())
                {
                    // The filter goes through the CompetitionEvent navigation, so it becomes a
                    // join in SQL and needs no Include.
                    query = query.Where(x => competitionEventIdsFilter.Contains(x.CompetitionEvent.CompetitionEventId));
                }
                
                return await query.ToListAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in GetRidesForStock");
                throw;
            }
        }
       
        /// <summary>
        /// Same as the overload below with no judges sheet filter.
        /// </summary>
        public Task<List<RideResult>> GetByCompetitionEvent(List<int> competitionEventIds, List<int> memberIds, bool readOnly)
        {
            return GetByCompetitionEvent(competitionEventIds, memberIds, readOnly, null);
        }

        /// <summary>
        /// Gets rides for the competition events, optionally filtered by judges sheet number
        /// </summary>
        public async Task<List<RideResult>> GetByCompetitionEvent(List<int> competitionEventIds, List<int> memberIds, bool readOnly, int? judgesSheetNumber)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                Logger.Info($"PERF: GetByCompetitionEvent - Started, CompEvtIds={competitionEventIds?.Count ?? 0}, MemberIds={memberIds?.Count ?? 0}, ReadOnly={readOnly}, JudgesSheetNumber={judgesSheetNumber?.ToString() ?? "null"}");

                // A null or empty id list returns null rather than an empty list, and the database
                // is not queried.
                if (competitionEventIds == null || competitionEventIds.Count == 0)
                {
                    Logger.Info($"PERF: GetByCompetitionEvent - No competition event IDs provided, returning null in {stopwatch.ElapsedMilliseconds}ms");
                    return null;
                }

                var stepStopwatch = Stopwatch.StartNew();
                
                // Rides with a null CompetitionEventId are compared as 0, so they match only if 0
                // is among the requested ids. For example, ids {12, 15} return rides of events 12
                // and 15 with their event, member and ride code loaded.
                var query = UnitOfWork.Rides
                    .Include(x => x.CompetitionEvent)
                    .Include(x => x.CompetitionEvent.Event)
                    .Include(x => x.Member)
                    .Include(x => x.RideCode)
                    .Where(x => competitionEventIds.Contains(x.CompetitionEventId ?? 0));

                if (memberIds != null && memberIds.Any())
                {
                    query = query.Where(x => memberIds.Contains(x.MemberId));
                }

                // Server-side judges sheet filtering
                if (judgesSheetNumber.HasValue)
                {
                    // The sheet number filter runs in SQL, so rides from other sheets are never
                    // loaded.
                    query = query.Where(x => x.JudgesSheetNumber == judgesSheetNumber.Value);
                }

                var result = await query.AsNoTrackingIf(readOnly).ToListAsync();
                
                Logger.Info($"PERF: GetByCompetitionEvent - Query completed in {stepStopwatch.ElapsedMilliseconds}ms, ResultCount={result?.Count ?? 0}");
                
                stopwatch.Stop();
                Logger.Info($"PERF: GetByCompetitionEvent - TOTAL COMPLETED in {stopwatch.ElapsedMilliseconds}ms");
                
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in GetByCompetitionEvent");
                throw;
            }
        }

        /// <summary>
        /// Only RideCode is included. Rides whose EventEntryId is null never match.
        /// </summary>
        public async Task<List<RideResult>> GetByEventEntries(List<int> eventEntryIds)
        {
            return await UnitOfWork.Rides
                    .Include(r => r.RideCode)
                    .Where(r => eventEntryIds.Contains(r.EventEntryId.Value)).ToListAsync();
        }

        public async Task<List<RideResult>> GetByTeam(int teamId)
        {
            var uow = UnitOfWork;
            // Inner join to EventEntries on EventEntryId, so rides with no matching event entry
            // are never returned, even if their team would match.
            return await uow.Rides                    
                    .Join(uow.EventEntries, rd => rd.EventEntryId, ee => ee.EventEntryId, (rd, ee) => new { rd, ee })
                    .Where(oo => oo.ee.TeamId == teamId)
                    .Select(oo => oo.rd)
                    .ToListAsync();
        }

        /// <summary>
        /// A ride counts as qualified when it has a positive TotalScore or a positive TotalTime.
        /// For example, score 0 with time 14.2 qualifies, while score 0 with no time does not.
        /// </summary>
        public async Task<bool> HasQualifiedRides(int rodeoId, EventIds eventid)
        {
            var retVal = await UnitOfWork.Rides.AnyAsync(x => x.RodeoId == rodeoId 
                        && x.CompetitionEvent.EventId == eventid
                        && (x.TotalScore > 0 || (x.TotalTime != null && x.TotalTime > 0)));
            return retVal;
        }

        /// <summary>
        /// Unlike HasQualifiedRides, any ride of the rodeo and event counts, including ones with no
        /// score or time.
        /// </summary>
        public async Task<bool> HasAnyRides(int rodeoId, EventIds eventId)
        {
            return await UnitOfWork.Rides.AnyAsync(x => x.RodeoId == rodeoId && x.CompetitionEvent.EventId == eventId);
        }

        /// <summary>
        /// Adds rides for test data generation
        /// </summary>
        /// <param name="rides"></param>
        /// <param name="doSave"></param>
        /// <returns></returns>
        public async Task AddRides(List<RideResult> rides, bool doSave)
        {
            var totalStopwatch = Stopwatch.StartNew();
            // The rodeo id of the first ride is used only as an extra argument to the log calls; a
            // null or empty list gives 0.
            var rodeoId = rides?.FirstOrDefault()?.RodeoId ?? 0;
            
            Logger.Info($"PERF: AddRides - Started, NewRideCount={rides?.Count ?? 0}, DoSave={doSave}", rodeoId);
            
            if (rides == null || !rides.Any())
            {
                Logger.Info($"PERF: AddRides - No rides to add, completed in {totalStopwatch.ElapsedMilliseconds}ms", rodeoId);
                return;
            }
            
            var stepStopwatch = Stopwatch.StartNew();
            
            foreach (var x in rides)
            {
                // The Stock navigation is cleared before Add. Add marks everything reachable from
                // an entity as Added, so this keeps the referenced stock objects from being
                // inserted as new rows.
                x.Stock = null;
            }
            
            Logger.Info($"PERF: AddRides - Stock nullification completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
            Logger.Log(LogLevel.Debug, "Adding rides", rides);

            var uow = UnitOfWork;

            // Save original AutoDetectChanges setting
            var previousAutoDetectState = uow.Configuration.AutoDetectChangesEnabled;
            
            try
            {
                // Disable AutoDetectChanges during bulk operations
                uow.Configuration.AutoDetectChangesEnabled = false;
                
                stepStopwatch.Restart();
                // Log ChangeTracker state before adding
                var beforeCount = uow.ChangeTracker.Entries().Count();
                Logger.Info($"PERF: AddRides - ChangeTracker entries before add: {beforeCount}, AutoDetectChanges={uow.Configuration.AutoDetectChangesEnabled}", rodeoId);
                
                stepStopwatch.Restart();
                // Add entities to context
                foreach (var ride in rides)
                {
                    uow.Rides.Add(ride);
                }
                
                Logger.Info($"PERF: AddRides - Individual Add() calls completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);

                stepStopwatch.Restart();
                // Force change detection once after all adds (when AutoDetectChanges is disabled)
                uow.ChangeTracker.DetectChanges();
                
                var afterCount = uow.ChangeTracker.Entries().Count();
                Logger.Info($"PERF: AddRides - DetectChanges completed in {stepStopwatch.ElapsedMilliseconds}ms, ChangeTracker entries after: {afterCount}, New entries: {afterCount - beforeCount}", rodeoId);

                // With doSave false, the rides stay in the Added state in this unit of work and
                // are written only by a later SaveChangesAsync on it, such as Save().
                if (doSave)
                {
                    stepStopwatch.Restart();
                    
                    // Log what we're about to save
                    var pendingChanges = uow.ChangeTracker.Entries()
                        .Count(e => e.State == EntityState.Added || e.State == EntityState.Modified || e.State == EntityState.Deleted);
                    Logger.Info($"PERF: AddRides - SaveChanges started, PendingChanges={pendingChanges}", rodeoId);
                    
                    await uow.SaveChangesAsync();
                    
                    Logger.Info($"PERF: AddRides - SaveChanges completed in {stepStopwatch.ElapsedMilliseconds}ms", rodeoId);
                }
            }
            finally
            {
                // Restore original AutoDetectChanges setting
                uow.Configuration.AutoDetectChangesEnabled = previousAutoDetectState;
                Logger.Info($"PERF: AddRides - AutoDetectChanges restored to {previousAutoDetectState}", rodeoId);
            }
            
            totalStopwatch.Stop();
            Logger.Info($"PERF: AddRides - TOTAL COMPLETED in {totalStopwatch.ElapsedMilliseconds}ms, RidesAdded={rides.Count}", rodeoId);
        }

        /// <summary>
        /// Updates rides for test data generation
        /// </summary>
        /// <param name="rides"></param>
        /// <returns></returns>
        public async Task UpdateRides(List<RideResult> rides)
        {
            // Logged before the null check, so a null or empty list is logged as well.
            Logger.Log(LogLevel.Debug, "Updating rides", rides);

            if (rides != null && rides.Any())
            {
                var uow = UnitOfWork;

                foreach (var rr in rides)
                {
                    // Each ride is looked up by its key in this unit of work. Ids not found are
                    // skipped without an error.
                    var ride = await uow.Rides.FindAsync(rr.RideResultId);

                    if (ride != null)
                    {
                        ride.CopyFrom(rr);
                        // Saving inside the loop commits each found ride separately. If a later
                        // save fails, the earlier rides stay written.
                        await uow.SaveChangesAsync();
                    }

                }
            }
        }



        /// <summary>
        /// Persists all pending changes in the unit of work, for example rides left unsaved by
        /// AddRides with doSave false. Failures are logged and rethrown.
        /// </summary>
        public async Task Save()
        {
            try
            {
                await UnitOfWork.SaveChangesAsync();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in Save");
                throw;
            }
        }

        /// <summary>
        /// Unlike Save(), exceptions are not rethrown: they are logged and returned as Success
        /// false with the exception message. A null item also returns Success false without
        /// touching the database.
        /// </summary>
        public async Task<ServiceResponse> Save(RideResult item)
        {
            var retval = new ServiceResponse();
            Logger.Audit("Saving Ride", item);
            if (item == null)
            {
                retval.Message = $"Ride is null, cannot be updated.";
                retval.Success = false;
                Logger.Error($"Ride is null, cannot be updated.");
            }
            else
            {
                try
                {
                    var uow = UnitOfWork;
                    // An id of 0 marks a new ride to insert. A nonzero id is not attached here, so
                    // only changes the unit of work already tracks are written.
                    if (item.RideResultId == 0)
                    {

                        uow.Rides.Add(item);
                    }
                    await uow.SaveChangesAsync();
                    item.RideResultId = item.RideResultId;
                    retval.Success = true;
                    retval.Message = "Ride successfully updated.";
                    retval.Cancelled = false;
                }
                catch (Exception e)
                {
                    retval.Success = false;
                    retval.Message = "Exception " + e.Message;
                    retval.Cancelled = false;
                    Logger.Error(e, $"Update Exception: {e.Message}", item.RodeoId);
                }
            }
            return retval;
        }

        /// <summary>
        /// Delegates directly to the unit of work.
        /// </summary>
        public List<object> GetModifiedOrAddedEntities()
        {
            return UnitOfWork.GetModifiedOrAddedEntities();
        }

        /// <summary>
        /// The optional unit of work lets RemoveScore build the query on the same instance that
        /// later removes and saves the rows.
        /// </summary>
        private IQueryable<RideResult> GetScoresQuery(int eventEntryId, ISecretarySystemUnitOfWork uow = null)
        {
            return (uow ?? UnitOfWork).Rides.Where(r => r.EventEntryId == eventEntryId);
        }

        /// <summary>
        /// payoffs must not be null. Rides listed in payoffs but not found in the database are
        /// ignored, and all changes are saved in one call.
        /// </summary>
        public Task SavePayoffs(List<RideResultPayoffModel> payoffs)
        {
            var uow = UnitOfWork;
            Logger.Audit("Saving payoffs", payoffs);

            // This is a lazy projection of the payoff list; Entity Framework reads it when it
            // turns the Contains below into SQL.
            var ids = payoffs.Select(p => p.RideResultId);

            foreach (var entity in uow.Rides.Where(r => ids.Contains(r.RideResultId)))
            {
                // SingleOrDefault throws if two payoffs share a RideResultId.
                var payoff = payoffs.SingleOrDefault(p => p.RideResultId == entity.RideResultId);

                if (payoff != null)
                {
                    entity.DayMoney = payoff.DayMoney;
                    entity.GroundMoney = payoff.GroundMoney;
                    entity.PayoffMoney = payoff.PayoffMoney;
                }
            }
            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// Selects rides of the rodeo that are either listed in DayMoneyPayouts or whose event
        /// entry's OriginalCompetitionEventId is in CompetitionEventIds. A null original id counts
        /// as 0.
        /// </summary>
        public Task SaveDayMoneyPayoffs(DayMoneyInfo payoffs, int rodeoId)
        {
            var uow = UnitOfWork;
            Logger.Audit($"Saving DayMoney payoffs", payoffs);
            var ceIds = payoffs.CompetitionEventIds;
            var rrIds = payoffs.DayMoneyPayouts.Select(x => x.RideResultId).ToList();

            foreach(var entity in uow.Rides.Join(uow.EventEntries, dmr => dmr.EventEntryId,
                dmee => dmee.EventEntryId, (dmr, dmee) => new { dmr, dmee })
                .Where(h => h.dmr.RodeoId == rodeoId && (rrIds.Contains(h.dmr.RideResultId) || ceIds.Contains(h.dmee.OriginalCompetitionEventId ?? 0))).Select(h => h.dmr))
            {
                // Listed rides get their payout amount, and every other selected ride is reset to
                // 0. For example, with CompetitionEventIds {5} and a payout of 50 for ride 10,
                // ride 10 gets 50 and another ride in event 5 gets 0. If a ride id appears twice,
                // the first payout wins.
                var dupe = payoffs.DayMoneyPayouts.FirstOrDefault(p => p.RideResultId == entity.RideResultId);
                entity.DayMoney = dupe?.DayMoney ?? 0.0M;
            }

            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// Recalculates standings for the given competition events through the standings service;
        /// nothing is read or written here.
        /// </summary>
        public Task UpdateStandingsPayoff(int rodeoId, List<int> competitionEventIds)
        {
            return StandingsService.CalcRodeoEventStandings(rodeoId, competitionEventIds);
        }

        public Task UpdateStandingsPayoffPostTurnout(int rodeoId, List<int> competitionEventIds)
        {
            return StandingsService.CalcRodeoEventStandingsPostTurnout(rodeoId, competitionEventIds);
        }

        /// <summary>
        /// Unlike GetByCompetitionEvent, results are never tracked, there is no member or sheet
        /// filter, and an empty id list matches no rows instead of returning null.
        /// </summary>
        public async Task<List<RideResult>> GetByCompetitionEventId(List<int> competitionEventIds)
        {
            return await UnitOfWork.Rides
                .Include(x => x.CompetitionEvent)
                .Include(x => x.CompetitionEvent.Event)
                .Include(x => x.Member)
                .Include(x => x.RideCode)
                .Where(r => r.CompetitionEventId.HasValue && competitionEventIds.Contains(r.CompetitionEventId.Value)).AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Async, tracked lookup by primary key. Returns null when no ride has that id.
        /// </summary>
        public async Task<RideResult> Get(int id)
        {
            return await UnitOfWork.Rides.FirstOrDefaultAsync(r => r.RideResultId == id);
        }

        

        /// <summary>
        /// Competition event ids for the rodeo, event and go number are first loaded into memory.
        /// Then ground and payoff money are zeroed only on rides that have a positive amount, so
        /// untouched rides are not loaded. DayMoney is left as it is.
        /// </summary>
        public Task ClearPayoutsForGo(int rodeoId, EventIds eventId, int goNumber)
        {
            var uow = UnitOfWork;
            var ce = uow.CompetitionEvents.Where(x => x.RodeoId == rodeoId && x.EventId == eventId && x.GoNumber == goNumber)
                .Select(x => x.CompetitionEventId).ToList();
            foreach (var r in uow.Rides.Where(r => r.CompetitionEventId.HasValue && ce.Contains(r.CompetitionEventId.Value) &&
            (r.GroundMoney > 0.0M || r.PayoffMoney > 0.0M)))
            {
                r.GroundMoney = 0.0M;
                r.PayoffMoney = 0.0M;
            }
            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// Zeroes DayMoney for one competition event only, leaving ground and payoff money
        /// unchanged. Only rides with positive day money are loaded, and all are saved in one call.
        /// </summary>
        public Task ClearDayMoney(int compEvtId)
        {
            var uow = UnitOfWork;
            foreach (var r in uow.Rides.Where(r => r.CompetitionEventId == compEvtId && r.DayMoney > 0.0M))
            {
                r.DayMoney = 0.0M;
            }
            return uow.SaveChangesAsync();
        }
    }

}
