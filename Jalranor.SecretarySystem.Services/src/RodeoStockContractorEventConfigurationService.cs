/*
 * Keeps a rodeo's links between stock contractors and event configurations in step with the stock
 * entered for that rodeo, and reads those links for one contractor. The sync method loads the
 * rodeo's stock (event, contractor) pairs, existing links, event configurations and stock
 * contractors first, then works in memory. Primary contractors get a pair for every event
 * configuration, stale links are removed, absent ones are added, and one save commits both. All
 * queries and changes go through the UnitOfWork inherited from ServiceBase.
 */
namespace Jalranor.SecretarySystem.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Data.Entity;
    using System.Linq.Expressions;
    using Common;
    using Jalranor.Common.Data.Contracts;
    using Jalranor.Common.Enum;
    using Contracts;
    using Data.Local.Entity;
    using Models;

    public class RodeoStockContractorEventConfigurationService : ServiceBase, IRodeoStockContractorEventConfigurationService
    {
        /// <summary>
        /// Returns untracked links for the contractor within the given rodeo, with
        /// RodeoStockContractor loaded. The contractor must not be null, since its ContractorId is
        /// read while building the filter.
        /// </summary>
        public Task<List<RodeoStockContractorEventConfiguration>> GetActiveEventRodeoStockByContractor(ContractorModel contractor, Int32 rodeoId)
        {
            return UnitOfWork.RodeoStockContractorEventConfiguration.Include(y => y.RodeoStockContractor).AsNoTracking().Where(
                x => x.RodeoStockContractor.ContractorId == contractor.ContractorId
                     && x.RodeoStockContractor.RodeoId == rodeoId).ToListAsync();
        }

        public async Task EnsureContractorsForRodeoAsync(Int32? rodeoId)
        {
            // A null, zero or negative id ends the call before any query runs.
            if (!rodeoId.HasValue || rodeoId <= 0)
            {
                return;
            }

            // One unit of work instance serves every query and the final save, so removals and
            // additions are committed together.
            var uow = UnitOfWork;

            // Distinct gives one entry per (event, contractor) pair, even when a contractor
            // supplies several head of stock to the same event.
            var contractorEvents = await uow.RodeoStock.Include(s => s.Stock).Where(x => x.RodeoId == rodeoId).Select(
                s => new { s.EventId, s.Stock.ContractorId }).Distinct().ToListAsync();

            var rodeoStockContractors =
                await uow.RodeoStockContractorEventConfiguration.Include(c => c.EventConfiguration)
                    .Include(c => c.RodeoStockContractor).Where(c => c.EventConfiguration.RodeoId == rodeoId)
                    .ToListAsync();
            var evtConfigs = await uow.EventConfigurations.Where(c => c.RodeoId == rodeoId).ToListAsync();
            var rsContractors = await uow.RodeoStockContractors.Where(c => c.RodeoId == rodeoId).ToListAsync();
            // Only contractors of the Primary type get pairs for events where they have no stock.
            var rsContractorIds = rsContractors.Where(x => x.ContractorTypeId == StockContractorTypeIds.Primary).Select(x => x.ContractorId).ToList();
            if (rsContractorIds.Any())
            {
                foreach (var primaryContractorId in rsContractorIds)
                {
                    // Pairs whose contractor id is zero or null fail the greater-than test and are
                    // left out of this check.
                    var contractorEventsFiltered = contractorEvents?.Where(
                        x => x.ContractorId > 0 && x.ContractorId == primaryContractorId).ToList();
                    foreach (var evtConfig in evtConfigs)
                    {
                        // For example, a primary contractor 7 with stock only in event 3, and
                        // configurations for events 3 and 5, gains the pair (5, 7), while (3, 7)
                        // is not added again.
                        if ((contractorEventsFiltered == null || !contractorEventsFiltered.Any(
                            x => x.ContractorId == primaryContractorId && x.EventId == evtConfig.EventId)))
                        {
                            contractorEvents.Add(
                                new { EventId = evtConfig.EventId, ContractorId = (Int32?)primaryContractorId });
                        }
                    }
                }
            }

            // A link is removed only if no (contractor, event) pair, from stock or added for a
            // primary contractor, matches it. Links whose contractor has an ZensavanId of 0 are never
            // removed here.
            var missingRodeoStockContractorConfigurations = rodeoStockContractors?.Where(
                c => c.RodeoStockContractor.ZensavanId != 0 && contractorEvents.All(
                    id => id.ContractorId != c.RodeoStockContractor.ContractorId
                          || id.EventId != c.EventConfiguration.EventId)).ToList();
            if (missingRodeoStockContractorConfigurations != null && missingRodeoStockContractorConfigurations.Any())
            {
                uow.RodeoStockContractorEventConfiguration.RemoveRange(missingRodeoStockContractorConfigurations);
            }

            // A pair with no existing link becomes a new link only when the rodeo has a
            // configuration for its event and a stock contractor row for its contractor. Otherwise
            // it is skipped without error.
            foreach (var contractorEvent in contractorEvents)
            {
                if (contractorEvent != null)
                {
                    if (rodeoStockContractors == null || !rodeoStockContractors.Any(
                       e => e.RodeoStockContractor != null
                            && e.RodeoStockContractor.ContractorId == contractorEvent.ContractorId
                            && e.EventConfiguration != null
                            && e.EventConfiguration.EventId == contractorEvent.EventId))
                    {
                        // If several configurations share the event id, the first one found is
                        // used.
                        var evtConfig = evtConfigs.FirstOrDefault(c => c.EventId == contractorEvent.EventId);
                        if (evtConfig != null)
                        {
                            var rsContractor =
                                rsContractors.FirstOrDefault(c => c.ContractorId == contractorEvent.ContractorId);
                            if (rsContractor != null)
                            {
                                var add = new RodeoStockContractorEventConfiguration()
                                {
                                    EventConfigurationId = evtConfig.EventConfigurationId,
                                    RodeoStockContractorId = rsContractor.RodeoStockContractorId
                                };
                                uow.RodeoStockContractorEventConfiguration.Add(add);
                            }
                        }
                    }
                }
            }

            // The removals queued above and the additions made in the loop are written here in a
            // single save.
            await uow.SaveChangesAsync();
        }
    }
}
