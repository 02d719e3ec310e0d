using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Common = Jalranor.SecretarySystem.Services.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using System;
using System.Diagnostics;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Reride entries are numbered per competition event starting at 1; turnout candidates built
    /// here carry RerideNumber 0 and RerideEntryId 0 until they are saved, which is how the listing
    /// methods tell them apart.
    /// </summary>
    public class RerideService : ServiceBase, IRerideService
    {
        /// <summary>
        /// Gets all Reride Entries for provided Competition Events
        /// </summary>
        /// <param name="competitionEvents">Collection of CompetitionEvent to collect Reride Entries for</param>
        /// <returns>Collection of RerideEntry</returns>
        public List<RerideEntry> GetRerideEntries(List<CompetitionEvent> competitionEvents)
        {
            List<int> competitionEventIds = new List<int>();

            foreach (var competitionEvent in competitionEvents)
            {
                competitionEventIds.Add(competitionEvent.CompetitionEventId);
            }

            return GetRerideEntries(competitionEventIds).ToList();

        }

        /// <summary>
        /// Returns null, not an empty collection, when the id list is null or empty, so callers
        /// must check for null. Entries with no competition event are matched as id 0.
        /// </summary>
        public ICollection<RerideEntry> GetRerideEntries(List<int> competitionEventIds)
        {
            if (competitionEventIds != null && competitionEventIds.Any())
            {
                // Ordering by RerideNumber before the grouping keeps, for each stock, the entry with
                // the lowest reride number; later entries for the same stock are dropped.
                // The grouping runs in memory after the query.
                return UnitOfWork.RerideEntries
                                 .Include(t => t.CompetitionEvent)
                                 .Include(t => t.CompetitionEvent.Event)
                                 .Include(t => t.Stock.Contractor)
                                 .Where(re => competitionEventIds.Contains(re.CompetitionEventId ?? 0))
                                 .OrderBy(re => re.RerideNumber)
                                 .AsEnumerable()
                                 .GroupBy(r => r.StockId).Select(g => g.First())
                                 .ToList();
            }
            return null;
        }
        /// <summary>
        /// Saves all changes
        /// </summary>
        /// <returns>true if everything saves successfully</returns>
        public async Task<bool> Save()
        {
            await UnitOfWork.SaveChangesAsync();

            return true;
        }
        /// <summary>
        /// Updates the Reride order changing rerideNumber
        /// variable.
        /// </summary>
        /// <param name="rerideId">Reride Id to update</param>
        /// <param name="rerideNumber">New reride number for entry</param>
        /// <returns>True if they save and false if the save failed</returns>
        public async Task<bool> UpdateRerideOrder(int rerideId, int rerideNumber)
        {
            LoggerService.Instance.Audit("Updating reride order", rerideId);
            var uow = UnitOfWork;

            var rerideEntryUpdate = uow.RerideEntries.FirstOrDefault(i => i.RerideEntryId == rerideId);
            rerideEntryUpdate.RerideNumber = rerideNumber;

            return await uow.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Updates reride transaction.
        /// </summary>
        /// <param name="reride">Reride object to save</param>
        /// <returns>True if they save and false if the save failed</returns>
        public async Task<bool> UpdateRerideHistory(RerideHistory reride)
        {
            LoggerService.Instance.Audit("Updating reride history", reride);
            var uow = UnitOfWork;

            var rerideHistoryEntry = uow.RerideHistories.FirstOrDefault(i => i.RerideHistoryId == reride.RerideHistoryId);
            rerideHistoryEntry.CopyFrom(reride);

            return await uow.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Delete reride transactions.
        /// </summary>
        /// <param name="histories">List of reride histories to be deleted</param>
        /// <returns>True if they save and false if the save failed</returns>
        public async Task<bool> DeleteRerideHistory(List<RerideHistory> histories)
        {
            LoggerService.Instance.Audit("Deleting reride histories for EventEntryId: ", histories[0].EventEntryId);
            var uow = UnitOfWork;

            var ids = histories.Select(d => d.RerideHistoryId);

            var rerideHistoriesToDelete = uow.RerideHistories.Where(i => ids.Contains(i.RerideHistoryId));
            uow.RerideHistories.RemoveRange(rerideHistoriesToDelete);

            return await uow.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Updates declined rerides
        /// </summary>
        /// <param name="rerides">Collection of declined rerides</param>
        public async Task<bool> DeclineReride(List<RerideHistory> rerides)
        {
            // All rerides share one unit of work and are saved together once at the end, so either
            // every decline in the list is stored or none is.
            var uow = UnitOfWork;
            foreach (RerideHistory reride in rerides)
            {
                LoggerService.Instance.Audit("Declining reride", reride);
                // The stored history row, not the passed object, supplies the original scores
                // written back onto the rides below.
                var rerideHistoryEntry = uow.RerideHistories
                                            .Include(x => x.EventEntry.Stock)
                                            .FirstOrDefault(i => i.RerideHistoryId == reride.RerideHistoryId);

                //Now find the ride results for this reride and change them
                var rideResults = uow.Rides.Where(x => x.EventEntryId == rerideHistoryEntry.EventEntry.EventEntryId);
                // Stock is looked up for the entry's own rodeo so the restored stock name matches
                // that rodeo's stock record; if none exists the loop below fails on stock.Name.
                var stock = uow.RodeoStock.Where(x => x.StockId == rerideHistoryEntry.EventEntry.Stock.StockId && x.RodeoId == rerideHistoryEntry.EventEntry.RodeoId).FirstOrDefault();

                // Every ride result of the event entry is reset to a plain ride on the original
                // stock with the scores saved in the history; missing saved scores become 0.
                foreach (RideResult ride in rideResults)
                {
                    ride.RideCodeId = RideCodeIds.Competed;
                    ride.RerideCodeId = null;
                    ride.StockId = rerideHistoryEntry.EventEntry.StockId;
                    ride.StockName = stock.Name;
                    ride.LeftStock = rerideHistoryEntry.LeftStock ?? 0;
                    ride.RightStock = rerideHistoryEntry.RightStock ?? 0;
                    ride.LeftRide = rerideHistoryEntry.LeftRide ?? 0;
                    ride.RightRide = rerideHistoryEntry.RightRide ?? 0;
                    ride.TotalScore = rerideHistoryEntry.TotalScore ?? 0;
                }

                // Marking the history declined keeps it out of
                // GetRerideHistoryEntriesForContestants, which only returns rows where WasDeclined
                // is false.
                rerideHistoryEntry.WasDeclined = true;
            }

            return await uow.SaveChangesAsync() > 0;
        }
        /// <summary>
        /// Adds a new Reride record
        /// </summary>
        /// <param name="reride">Reride object to enter</param>
        /// <returns>True if they save and false if the save failed</returns>
        public async Task<bool> AddNew(RerideEntry reride)
        {
            LoggerService.Instance.Audit("Add new reride", reride, reride.RodeoId);
            var uow = UnitOfWork;
            uow.RerideEntries.Add(reride);
            await uow.SaveChangesAsync();
            // The saved entry is let go, so what the caller hangs on it afterwards (the draw puts
            // its stock and competition event back) is not saved with this unit's later changes.
            uow.ChangeTracker.Entries<RerideEntry>().Single(e => e.Entity == reride).State = EntityState.Detached;

            return true;
        }

        public async Task DeleteRangeAsync(IEnumerable<int> rerideEntryIds)
        {
            var uow = UnitOfWork;
            
            // Competition event ids are read before the delete because the rows are gone
            // afterwards; ids that are null or 0 are skipped and duplicates are collapsed so each
            // event is renumbered once.
            var competitionEvenIds = await uow.RerideEntries.Where(r => rerideEntryIds.Contains(r.RerideEntryId) && r.CompetitionEventId > 0).Select(r => r.CompetitionEventId).Distinct().ToListAsync();
                        
            var rerides = uow.RerideEntries.Where(r => rerideEntryIds.Contains(r.RerideEntryId));
            
            uow.RerideEntries.RemoveRange(rerides);
            await uow.SaveChangesAsync();

            // Renumbering runs after the delete is saved so the gaps left by removed entries are
            // closed, for example entries 1, 2, 3 with 2 deleted become 1, 2.
            competitionEvenIds.ForEach(id =>
            {
                RenumberRerides(id.Value);
            });            
        }
        
        /// <summary>
        /// Deletes the specified Reride Entry
        /// </summary>
        /// <param name="rerideEntryId">ID to delete</param>
        public void Delete(int rerideEntryId)
        {
            var uow = UnitOfWork;
            var reride = uow.RerideEntries.FirstOrDefault(i => i.RerideEntryId == rerideEntryId);
            try
            {
                // A null competition event id becomes 0, so RenumberRerides then works on entries
                // that match 0.
                int competitionEventId = reride.CompetitionEventId.HasValue ? reride.CompetitionEventId.Value : 0;

                LoggerService.Instance.Audit("Delete reride", reride, reride.RodeoId);
                uow.RerideEntries.Remove(reride);
                uow.SaveChanges();
                // Renumbering only happens after the delete has been saved.
                if (reride != null)
                {
                    RenumberRerides(competitionEventId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Gets a RerideEntry by ID
        /// </summary>
        /// <param name="rerideEntryId">ID for RerideEntry you are looking for</param>
        /// <returns>RerideEntry</returns>
        public RerideEntry GetById(int rerideEntryId)
        {
            return UnitOfWork.RerideEntries.FirstOrDefault(r => r.RerideEntryId == rerideEntryId);
        }
        public async Task<bool> AddRerideHistories(List<RerideHistory> rerideHistoryEntries)
        {
            if (rerideHistoryEntries != null && rerideHistoryEntries.Any())
            {
                var uow = UnitOfWork;
                uow.RerideHistories.AddRange(rerideHistoryEntries);

                // Success means exactly one row was written per history; any extra rows written by
                // the save, such as related entities, make this return false even though the data
                // is stored.
                return await uow.SaveChangesAsync() == rerideHistoryEntries.Count;
            }
            // A null or empty list writes nothing and reports false.
            return false;
        }
        public List<RerideCode> GetAllRerideCodes()
        {
            return UnitOfWork.RerideCodes.ToList();
        }

        public List<RerideCode> GetRerideCodesForEvent(List<EventIds> eventIds)
        {
            try
            {
                // Score cards, miscellaneous income and notes take no reride codes; when every
                // requested event is one of these, or the list is null, null is returned instead
                // of a list.
                List<EventIds> noRerideCodes = new List<EventIds>{ EventIds.ScoreCard, EventIds.MiscellaneousIncome, EventIds.Notes, };
                if (eventIds == null || eventIds.Count(x => !noRerideCodes.Contains(x)) == 0)
                {
                    return null;
                }

                return GetAllRerideCodes();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }

        }

        public List<RerideEntry> GetTurnoutRerideEntries(int rodeoId, List<EventIds> eventIds)
        {
            try
            {
                List<RerideEntry> result = new List<RerideEntry>();

                // A turnout candidate is an entry in this rodeo and these events that either has a
                // turnout code other than None or has a ride coded NR, and that has stock
                // assigned; entries without stock cannot be offered as a reride.
                List<EventEntry> eventEntries = UnitOfWork.EventEntries
                                                          .Include(x => x.CompetitionEvent)
                                                          .Include(x => x.RideResults.Select(r => r.RideCode))
                                                          .Include(x => x.Rodeo)
                                                          .Include(x => x.Stock)
                                                          .Where(x => x.RodeoId == rodeoId && eventIds.Contains(x.CompetitionEvent.EventId) &&
                                                                                ((x.TurnoutCodeId.HasValue && x.TurnoutCodeId.Value != TurnoutCodeIds.Unknown) ||
                                                                                 (x.RideResults.Any(r => r.RideCode.RideCodeId == RideCodeIds.NotRideNR))) && //"NR - not ride
                                                                                x.StockId.HasValue && x.StockId.Value > 0
                                                                                )
                                                          .ToList();

                if (eventEntries.Count > 0)
                {
                    // Each candidate becomes an unsaved RerideEntry carrying the entry's event,
                    // rodeo and stock, with id and number left at 0.
                    result.AddRange(eventEntries.Select(x => new RerideEntry { RerideEntryId = 0, RerideNumber = 0, CompetitionEvent = x.CompetitionEvent, CompetitionEventId = x.CompetitionEventId, Rodeo = x.Rodeo, RodeoId = x.RodeoId, Stock = x.Stock, StockId = x.StockId.GetValueOrDefault() }));
                }

                return result;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }
        }

        public async Task<List<RerideHistory>> GetRerideHistoryEntriesForContestants(int rodeoId, List<EventIds> eventIds, List<int> memberIds, List<int> competitionEventIdsFilter)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                LoggerService.Instance.Info($"PERF: RerideService.GetRerideHistoryEntriesForContestants - Started, RodeoId={rodeoId}, EventIds={eventIds?.Count ?? 0}, MemberIds={memberIds?.Count ?? 0}, CompEvtIdsFilter={competitionEventIdsFilter?.Count ?? 0}");

                var result = new List<RerideHistory>();

                // With no rodeo or no events the method returns an empty list without querying.
                if (rodeoId > 0 && !Common.Utils.IsEmpty(eventIds))
                {
                    // Member ids and competition event ids are matched as 0 when the entry has
                    // none, and null filter lists are not checked here. Results are not tracked,
                    // so changing them does not update the database.
                    result = await UnitOfWork.RerideHistories
                                           .Include(rh => rh.EventEntry)
                                           .Include(rh => rh.EventEntry.CompetitionEvent)
                                           .Include(rh => rh.EventEntry.CompetitionEvent.Competition)
                                           .Where(rh => memberIds.Contains(rh.EventEntry.MemberId ?? 0) &&
                                                eventIds.Contains(rh.EventEntry.CompetitionEvent.EventId) &&
                                                rh.EventEntry.CompetitionEvent.RodeoId == rodeoId &&
                                                competitionEventIdsFilter.Contains(rh.EventEntry.CompetitionEventId ?? 0) && rh.WasDeclined == false)
                                           .AsNoTracking()
                                           .ToListAsync();
                }

                // Histories are grouped by bracket, then go, then competition sequence; within
                // that, histories with a positive random number come first and the rest follow,
                // with the order among ties left as returned by the query.
                var distinctResult = result
                    .OrderBy(x => x.EventEntry.CompetitionEvent.BracketId)
                    .ThenBy(x => x.EventEntry.CompetitionEvent.GoNumber)                    
                    .ThenBy(x => x.EventEntry.CompetitionEvent.Competition.SequenceNumber)
                    .ThenBy(x => x.RandomNumber <= 0 ? 1 : 0) // 1st sort the entries with RandomNumber > 0, 2nd sort the entries with RandomNumber <= 0 
                    .ToList();

                stopwatch.Stop();
                LoggerService.Instance.Info($"PERF: RerideService.GetRerideHistoryEntriesForContestants - COMPLETED in {stopwatch.ElapsedMilliseconds}ms, ResultCount={distinctResult?.Count ?? 0}");

                return distinctResult;
            }
            catch (Exception e)
            {
                LoggerService.Instance.Log(LogLevel.Error, e, "Error in RerideService.GetRerideHistoryEntriesForContestants");
                throw;
            }
        }

        public List<RerideEntry> GetAllRerides(int rodeoId, List<EventIds> eventIds)
        {
            try
            {
                List<RerideEntry> result = new List<RerideEntry>();

                // Without a rodeo or any events the result is empty and no turnout candidates are
                // added.
                if (rodeoId > 0 && eventIds != null && eventIds.Any())
                {
                    result = UnitOfWork.RerideEntries
                                       .Include(x => x.CompetitionEvent)
                                       .Include(x => x.CompetitionEvent.Competition)
                                       .Include(x => x.Stock.Contractor)
                                       .Where(x => x.RodeoId == rodeoId && eventIds.Contains(x.CompetitionEvent.EventId))
                                       .ToList();

                    List<RerideEntry> turnoutRerideEntries = GetTurnoutRerideEntries(rodeoId, eventIds);

                    if (turnoutRerideEntries != null && turnoutRerideEntries.Count > 0)
                    {
                        result.AddRange(turnoutRerideEntries);
                    }
                }
                
                // Numbered rerides are listed after unnumbered turnout candidates: the first key
                // puts RerideNumber 0 ahead of numbered ones, then by number, then by competition
                // sequence.
                return result.OrderBy(x => x.RerideNumber > 0 ? 1 : 0).ThenBy(x => x.RerideNumber).ThenBy(x => x.CompetitionEvent.Competition.SequenceNumber).ToList();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }

        }

        public List<RerideEntry> GetReridesForCompetitionEvents(List<int> competitionEventIds, List<EventIds> eventIds, bool includeTurnouts)
        {
            // Sectioned competition events are swapped for the matching unsectioned event of the
            // same rodeo, event, competition, go and go type, because rerides are looked up
            // against section 0. If no such event exists a null is added to the list.
            List<CompetitionEvent> competitionEvents = UnitOfWork.CompetitionEvents.AsNoTracking().Where(x => competitionEventIds.Contains(x.CompetitionEventId)).ToList();
            List<CompetitionEvent> ceList = new List<CompetitionEvent>();
            
            foreach (var ce in competitionEvents)
            {
                if (ce.SectionNumber != 0)
                {
                    var singleEntryCe = UnitOfWork.CompetitionEvents
                        .Where(c => c.RodeoId == ce.RodeoId &&
                                    c.EventId == ce.EventId &&
                                    c.CompetitionId == ce.CompetitionId &&
                                    c.GoNumber == ce.GoNumber &&
                                    c.GoType == ce.GoType &&
                                    c.SectionNumber == 0)
                        .FirstOrDefault();
                    ceList.Add(singleEntryCe);
                }
                else
                {
                    ceList.Add(ce);
                }
            }
            return GetReridesForCompetitionEvents(ceList, eventIds, includeTurnouts);
        }
        public List<RerideEntry> GetReridesForCompetitionEvents(List<CompetitionEvent> competitionEvents, List<EventIds> eventIds, bool includeTurnouts = false)
        {
            var uow = UnitOfWork;
            try
            {
                List<RerideEntry> result = new List<RerideEntry>();
                var rerideHistories = new List<RerideHistory>();

                if (!Common.Utils.IsEmpty(competitionEvents) && !Common.Utils.IsEmpty(eventIds))
                {
                    var competitionEventIds = competitionEvents.Select(x => x.CompetitionEventId).ToList();
                    // The rodeo id is taken from the first event only, so all events passed in are
                    // expected to belong to the same rodeo.
                    var rodeoId = competitionEvents[0].RodeoId; // There will always be at least one entry in the list
                    result = uow.RerideEntries
                                       .Include(x => x.CompetitionEvent)
                                       .Include(x => x.CompetitionEvent.Competition)
                                       .Include(x => x.Stock.Contractor)
                                       .Where(x => competitionEventIds.Contains(x.CompetitionEvent.CompetitionEventId) && eventIds.Contains(x.CompetitionEvent.EventId))
                                       .ToList() ?? new List<RerideEntry>();

                    // Collects every reride history for event entries in these competition events,
                    // so the stock they used can be excluded below.
                    rerideHistories = uow.CompetitionEvents.Join(uow.EventEntries,
                                                                 ce => ce.CompetitionEventId,
                                                                 ee => ee.CompetitionEventId,
                                                                 (ce, ee) => new { CompetitionEvents = ce, EventEntries = ee })
                                                           .Join(uow.RerideHistories,
                                                                 ee => ee.EventEntries.EventEntryId,
                                                                 rh => rh.EventEntryId,
                                                                 (ee, rh) => new { EventEntries = ee, RerideHistories = rh })
                                                .Where(x => x.EventEntries.EventEntries.RodeoId == rodeoId &&
                                                            competitionEventIds.Contains(x.EventEntries.CompetitionEvents.CompetitionEventId))
                                                .Select(r => r.RerideHistories)
                                                .ToList();

                    // Turnout candidates are limited to the same competition events as the stored
                    // rerides.
                    if (includeTurnouts)
                    {
                        result.AddRange(GetTurnoutRerideEntries(rodeoId, eventIds).Where(x => competitionEventIds.Contains(x.CompetitionEvent.CompetitionEventId)).ToList());
                    }

                    var stockIds = rerideHistories.Select(x => x.StockId).ToList();

                    // Any reride or turnout candidate whose stock already appears in a reride
                    // history is removed, so stock is not offered again once used as a reride.
                    result.RemoveAll(s => stockIds.Contains(s.StockId));
                }
                // Same ordering as GetAllRerides: unnumbered candidates first, then by reride
                // number, then by competition sequence.
                return result.OrderBy(x => x.RerideNumber > 0 ? 1 : 0).ThenBy(x => x.RerideNumber).ThenBy(x => x.CompetitionEvent.Competition.SequenceNumber).ToList();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }
        }

        private void RenumberRerides(int competitionEventId)
        {
            try
            {
                var uow = UnitOfWork;
                // Numbers follow the entry id order, not the previous reride numbers, so
                // renumbering after a delete reflects creation order and any manual reordering
                // from UpdateRerideOrder is replaced.
                IOrderedQueryable<RerideEntry> rerideEntries = uow.RerideEntries.Where(x => x.CompetitionEventId == competitionEventId).OrderBy(x => x.RerideEntryId);
                // Numbering restarts at 1 for each competition event.
                int rerideNumber = 1;
                foreach (var re in rerideEntries)
                {
                    re.RerideNumber = rerideNumber++;
                    LoggerService.Instance.Audit("Reordering reride", re, re.RodeoId);
                }
                // A single save stores all new numbers for the event.
                uow.SaveChanges();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// Gets the Reride History entry for an event entry
        /// </summary>
        /// <param name="eventEntryId">Event Entry Id</param>
        /// <returns>ReriderHistory</returns>
        public async Task<RerideHistory> GetRerideHistoryByEventEntry(int eventEntryId)
        {
            // Returns null when the entry has no reride history; if several exist, one of them is
            // returned without a defined order.
            return await UnitOfWork.RerideHistories.FirstOrDefaultAsync(r => r.EventEntryId == eventEntryId);
        }
    }
}
