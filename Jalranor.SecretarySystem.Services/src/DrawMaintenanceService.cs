/*
 * Clears the stock drawn for event entries and reride entries, then reports for each item what
 * happened. UpdateStockEventId splits the requests by entry type. Reride ids whose stock already
 * shows in a reride history of the same competition event are reported StockUsed and kept; the
 * others are deleted through the reride service. Event entry ids that already have a ride are
 * reported ExistingRide; the rest get a null stock id through the event entry service. Deletions
 * run before stock ids are cleared, and Success responses are added only after both calls return.
 */
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class DrawMaintenanceService : ServiceBase, Contracts.IDrawMaintenanceService
    {
        public DrawMaintenanceService(Contracts.IEventEntryService eventEntryService, Contracts.IRideResultService rideResultService, Contracts.IRerideService rerideService)
        {
            EventEntryService = eventEntryService;
            RideResultService = rideResultService;
            RerideService = rerideService;
        }

        private Contracts.IEventEntryService EventEntryService { get; set; }
        private Contracts.IRideResultService RideResultService { get; set; }
        private Contracts.IRerideService RerideService { get; set; }

        public async Task<List<UpdateStockEventResponse>> UpdateStockEventId(int rodeoId, UpdateStockEventRequest request)
        {
            // Wraps one request in a list; the returned list can still hold several responses for
            // it.
            return await UpdateStockEventId(rodeoId, new List<UpdateStockEventRequest> { request });
        }

        public async Task<List<UpdateStockEventResponse>> UpdateStockEventId(int rodeoId, List<UpdateStockEventRequest> requests)
        {
            // Rejects a non-positive rodeoId before any query runs.
            Ensure.IsTrue(rodeoId > 0, "rodeoId");
            var list = new List<UpdateStockEventResponse>();

            // The id sequences are deferred LINQ, so each query and filter below enumerates them
            // again; every entry type other than RerideEntry counts as an event entry.
            var eventEntryIds = requests.Where(r => r.EntryType != StockEntryType.RerideEntry).SelectMany(r => r.ItemIds);
            var eventEntryIdsForRers = await UnitOfWork.Rides.Where(r => r.EventEntryId > 0
                                                                     && eventEntryIds.Contains(r.EventEntryId.Value)).Select(r => r.RideResultId).ToListAsync();

            var rerideIds = requests.Where(r => r.EntryType == StockEntryType.RerideEntry).SelectMany(r => r.ItemIds);
            // A reride is used once its stock appears in a reride history of an entry in the
            // reride's competition event (as GetReridesForCompetitionEvents counts it).
            var completedRerides = await UnitOfWork.RerideEntries.Where(r => rerideIds.Contains(r.RerideEntryId)
                                                                        && UnitOfWork.RerideHistories.Any(h => h.StockId == r.StockId && h.EventEntry.CompetitionEventId == r.CompetitionEventId)).Select(r => r.RerideEntryId).ToListAsync();
            var pendingRerides = rerideIds.Where(r => !completedRerides.Contains(r)).ToList();

            // An entry with several rides appears once per ride here, so it yields several
            // ExistingRide responses.
            var eventEntryIdsWithRides = await UnitOfWork.Rides.Where(r => r.EventEntryId > 0
                                                                        && eventEntryIds.Contains(r.EventEntryId.Value)).Select(r => r.EventEntryId).ToListAsync();
            // ToDictionary throws if the same event entry id is requested twice; each value is
            // null, the stock id those entries are set to.
            var entries = eventEntryIds.Where(e => !eventEntryIdsWithRides.Contains(e)).ToDictionary(k => k, v => default(int?));

            list.AddRange(completedRerides.Select(id => new UpdateStockEventResponse
            {
                ItemId = id,
                Result = StockEventResultType.StockUsed
            }));
            list.AddRange(eventEntryIdsWithRides.Select(id => new UpdateStockEventResponse
            {
                ItemId = id.Value,
                Result = StockEventResultType.ExistingRide
            }));
            // If the delete throws, no stock ids are cleared and no response is returned.
            await RerideService.DeleteRangeAsync(pendingRerides);
            await EventEntryService.SetStockIdForEntriesAsync(rodeoId, entries);
            list.AddRange(pendingRerides.Select(r => new UpdateStockEventResponse
            {
                ItemId = r,
                Result = StockEventResultType.Success
            }));
            list.AddRange(entries.Select(e => new UpdateStockEventResponse
            {
                ItemId = e.Key,
                Result = StockEventResultType.Success
            }));
            return list;
        }
    }
}
