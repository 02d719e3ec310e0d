/*
 * Manages stock contractors and their links to rodeos through the UnitOfWork inherited from
 * ServiceBase. It lists contractors in or not in a rodeo, creates, updates and deletes contractor
 * rows, adds and removes rodeo link rows, and replaces a link's event configuration links. Read
 * methods build ContractorModel values from entities, trimming text and counting each contractor's
 * stock in the rodeo. Write methods stage their changes and end with one SaveChangesAsync, so a
 * call's changes are saved together; most pass exceptions to HandleException and rethrow them. The
 * async list variants run the synchronous helper inside Task.Run.
 */
using Jalranor.Common;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class ContractorService : ServiceBase, IContractorService
    {
        /// <summary>
        /// Event codes left out by GetEventConfigurations; the list is static and shared, and its
        /// Contains call becomes an IN test in the query.
        /// </summary>
        private static readonly List<string> ExcludedEvents = new List<string>() { "GB", "TRHL" };

        /// <summary>
        /// The entity is attached with only its key and then removed, so a delete runs without
        /// loading the row first; one the unit of work already tracks is removed as it is. An id
        /// that does not exist makes SaveChanges fail rather than return 0.
        /// </summary>
        public async Task<int> Delete(int contractorId)
        {
            try
            {
                // The audit entry is written before anything is removed, so it is logged even when
                // the delete later fails.
                LoggerService.Instance.Audit(string.Format("Deleting contractor with id {0}", contractorId), contractorId);
                var context = UnitOfWork;
                // Local looks only at entities the context already tracks and runs no query;
                // attaching a second instance with the same key would throw, so a tracked one is
                // reused instead.
                var entity = context.StockContractors.Local.FirstOrDefault(c => c.ContractorId == contractorId);
                if (entity == null)
                {
                    entity = new Contractor { ContractorId = contractorId };
                    context.StockContractors.Attach(entity);
                }
                context.StockContractors.Remove(entity);
                return await context.SaveChangesAsync(); // a single record
            }
            catch (Exception ex)
            {
                // HandleException sees the error first; the bare throw then rethrows it with its
                // stack intact, so callers still get the exception.
                HandleException(ex);
                throw;
            }
        }

        public ICollection<ContractorModel> GetListNotInRodeo(int rodeoId)
        {
            return GetListNotInRodeoHelper(rodeoId);
        }

        public async Task<ICollection<ContractorModel>> GetListNotInRodeoAsync(int rodeoId)
        {
            // The synchronous helper runs on a thread pool thread, so the caller can await it even
            // though the queries inside are not async.
            return await Task.Run(() => GetListNotInRodeoHelper(rodeoId).ToList());
        }

        private ICollection<ContractorModel> GetListNotInRodeoHelper(int rodeoId)
        {
            var contractors = new List<ContractorModel>();

            // A rodeoId of zero or less skips every query and returns an empty list.
            if (rodeoId > 0)
            {
                var context = UnitOfWork;
                var rodeoStockContractors = context.RodeoStockContractors.Include(x => x.Contractor).Where(x => x.RodeoId == rodeoId).ToList();
                var assignedContractorIds = rodeoStockContractors.Select(x => x.ContractorId).ToList();

                // Without assigned contractors the Contains filter is left out. Both branches keep
                // only contractors with a LegacyContractorId above 0 or a MemberNumber, ordered by
                // Name. Example: with contractors 3 and 7 linked to rodeo 5, every other
                // contractor meeting that test is returned.
                var unassignedContractors = (assignedContractorIds.Count > 0)
                                            ? context.StockContractors.Where(x => !assignedContractorIds.Contains(x.ContractorId) &&
                                            (x.LegacyContractorId > 0 || x.MemberNumber.HasValue)).OrderBy(x => x.Name).ToList()
                                            : context.StockContractors.Where(x => x.LegacyContractorId > 0 || x.MemberNumber.HasValue).OrderBy(x => x.Name).ToList();

                if (unassignedContractors.Count > 0)
                {
                    unassignedContractors.ForEach(x =>
                    {
                        // These contractors have no link to the rodeo, so there is no type to copy
                        // and no stock to count; Unknown and 0 are used.
                        contractors.Add(new ContractorModel
                        {
                            RodeoId = rodeoId,
                            ContractorId = x.ContractorId,
                            LegacyContractorID = x.LegacyContractorId,
                            City = x.City.SafeTrim(),
                            StateId = x.StateId,
                            Initials = x.Initials.SafeTrim(),
                            Name = x.Name.SafeTrim(),
                            MemberNumber = x.MemberNumber,
                            ContractorType = StockContractorTypeIds.Unknown,
                            StockCount = 0
                        });
                    });
                }
            }

            return contractors;
        }

        public ICollection<ContractorModel> GetListForRodeo(int rodeoId, List<StockContractorTypeIds> contractorTypes)
        {
            return GetListForRodeoHelper(rodeoId, contractorTypes);
        }

        public async Task<ICollection<ContractorModel>> GetListForRodeoAsync(int rodeoId, List<StockContractorTypeIds> contractorTypes)
        {
            return await Task.Run(() => GetListForRodeoHelper(rodeoId, contractorTypes).ToList());
        }

        /// <summary>
        /// Two modes: a positive rodeoId lists that rodeo's linked contractors, filtered by type
        /// when types are given; otherwise all contractors are listed, but only when no type or
        /// just Unknown is asked for.
        /// </summary>
        private ICollection<ContractorModel> GetListForRodeoHelper(int rodeoId, List<StockContractorTypeIds> contractorTypes)
        {
            var contractors = new List<ContractorModel>();
            var context = UnitOfWork;

            if (rodeoId > 0)
            {
                var roedoStockContractorQuery = context.RodeoStockContractors.
                    Include(x => x.Contractor).Where(x => x.RodeoId == rodeoId);

                // A null or empty type list means no type filter.
                if (contractorTypes != null && contractorTypes.Any())
                {
                    roedoStockContractorQuery = roedoStockContractorQuery.Where(c => contractorTypes.Contains(c.ContractorTypeId));
                }

                var rodeoStockContractors = roedoStockContractorQuery.OrderBy(c => c.Contractor.Name).ToList();

                if (rodeoStockContractors.Any())
                {
                    var contractorIDs = rodeoStockContractors.Select(x => x.ContractorId).ToList();
                    // One query loads all of the rodeo's stock owned by these contractors; stock
                    // with a null ContractorId is compared as -1. Counting per contractor then
                    // runs in memory, e.g. contractor 4 with three rows here gets StockCount 3.
                    var rodeoStockList = context.RodeoStock.Include(x => x.Stock).Where(x => x.RodeoId == rodeoId && contractorIDs.Contains(x.Stock.ContractorId ?? -1)).ToList();

                    rodeoStockContractors.ForEach(c =>
                    {
                        // Initials and Name come from the link row, which AddToRodeo copies from
                        // the contractor; the other fields start as defaults. IsOnZensavanRodeo is
                        // true when the link's ZensavanId is nonzero.
                        var contractor = new ContractorModel
                        {
                            RodeoId = rodeoId,
                            ContractorId = c.ContractorId,
                            LegacyContractorID = 0,
                            City = "",
                            StateId = StateIds.Unknown,
                            Initials = c.Initials.SafeTrim(),
                            Name = c.Name.SafeTrim(),
                            ContractorType = c.ContractorTypeId,
                            StockCount = rodeoStockList.Count(y => y.Stock.ContractorId == c.ContractorId),
                            IsOnZensavanRodeo = c.ZensavanId != 0
                        };

                        // With no loaded Contractor the defaults above stay and MemberNumber is
                        // left unset.
                        if (c.Contractor != null)
                        {
                            contractor.LegacyContractorID = c.Contractor.LegacyContractorId;
                            contractor.City = c.Contractor.City.SafeTrim();
                            contractor.StateId = c.Contractor.StateId;
                            contractor.MemberNumber = c.Contractor.MemberNumber;
                        }
                        contractors.Add(contractor);
                    });
                }
            }
            else if (contractorTypes == null || contractorTypes.Count <= 0 || (contractorTypes.Count <= 1 && contractorTypes[0] == StockContractorTypeIds.Unknown))
            {
                // The projection runs in the database; SafeTrim is a custom method the query
                // provider cannot translate, so trimming is done afterwards on the materialized
                // list.
                contractors = context.StockContractors.
                    Select(c => new ContractorModel
                    {
                        RodeoId = rodeoId,
                        ContractorId = c.ContractorId,
                        LegacyContractorID = c.LegacyContractorId,
                        City = c.City,
                        StateId = c.StateId,
                        Initials = c.Initials,
                        Name = c.Name,
                        MemberNumber = c.MemberNumber,
                        ContractorType = StockContractorTypeIds.Unknown
                    }).OrderBy(c => c.Name).ToList();

                if (contractors.Any())
                {
                    contractors.ForEach(c =>
                    {
                        c.City = c.City.SafeTrim();
                        c.Name = c.Name.SafeTrim();
                        c.Initials = c.Initials.SafeTrim();
                        c.StockCount = 0;
                    });
                }
            }

            return contractors;
        }

        /// <summary>
        /// No check on rodeoId; an id with no configurations gives an empty list. Event is included
        /// so its Code can be tested and is loaded on the results.
        /// </summary>
        public ICollection<EventConfiguration> GetEventConfigurations(int rodeoId)
        {
            return UnitOfWork.EventConfigurations
                    .Where(x => x.RodeoId == rodeoId)
                    .Include(y => y.Event)
                    .Where(z => !ExcludedEvents.Contains(z.Event.Code)).ToList();
        }

        /// <summary>
        /// Matching order: a nonzero ContractorId matches by id alone, else a nonzero
        /// LegacyContractorId matches by legacy id, else trimmed Initials and Name must both be
        /// equal. Trimming into locals lets the query compare them as parameters.
        /// </summary>
        private static IQueryable<Contractor> FindQuery(ISecretarySystemUnitOfWork context, Contractor item)
        {
            if (item.ContractorId != 0)
            {
                return context.StockContractors.Where(w => w.ContractorId == item.ContractorId);
            }

            var queryable = context.StockContractors.AsQueryable();
            if (item.LegacyContractorId != 0)
            {
                return queryable.Where(f => f.LegacyContractorId == item.LegacyContractorId);
            }

            var initials = item.Initials.SafeTrim();
            var name = item.Name.SafeTrim();
            return queryable.Where(f => f.Initials == initials && f.Name == name);
        }

        public async Task<ServiceResponse<int>> AddOrUpdate(ContractorModel item)
        {
            try
            {
                var context = UnitOfWork;
                // we match on id or on name and initials
                var list = await FindQuery(context, new Contractor { ContractorId = item.ContractorId, Name = item.Name, Initials = item.Initials }).ToListAsync();
                // find the right contractor (ie, multiple entries with the same name will be discriminated by memebershipId or LegacyContractorId)
                Contractor entity;
                // AddOrUpdate passes no LegacyContractorId to FindQuery, so lookup is by id or by
                // name and initials. Several matches with a legacy id of 0 or less pick the
                // MemberNumber match or else the first row; with a positive legacy id only that id
                // matches, e.g. two rows named Smith with initials JS and item legacy id 12 pick
                // the row with 12, and if none has 12 entity stays null.
                if (list.Count > 1)
                {
                    if (item.LegacyContractorID <= 0)
                    {
                        entity = list.Where(x => x.MemberNumber == item.MemberNumber).FirstOrDefault() ?? list.FirstOrDefault();
                    }
                    else
                    {
                        entity = list.Where(x => x.LegacyContractorId == item.LegacyContractorID).FirstOrDefault();
                    }
                }
                else
                {
                    entity = list.FirstOrDefault();
                }
                // No match means a new row is added; its fields are filled in below along the same
                // path as an update.
                if (entity == null)
                {
                    if (item.ContractorId != 0)
                        LoggerService.Instance.Warn("Creating new Contractor when ContractorId is already set", item);
                    LoggerService.Instance.Audit("Creating new contractor " + item.Name, item, item.RodeoId);
                    entity = new Contractor { MemberNumber = item.MemberNumber, ZensavanId = 0 };
                    context.StockContractors.Add(entity);
                }
                // This audit entry is written for new rows too, then with the item's ContractorId,
                // which may be 0.
                LoggerService.Instance.Audit(string.Format("Updating contractor with id {0}", item.ContractorId), item, item.RodeoId);
                entity.Name = item.Name.SafeTrim();
                entity.Initials = item.Initials.SafeTrim();
                entity.City = item.City.SafeTrim();
                entity.StateId = item.StateId;
                // LegacyContractorId and MemberNumber are overwritten with the item's values even
                // when those are 0 or null.
                entity.LegacyContractorId = item.LegacyContractorID;
                entity.MemberNumber = item.MemberNumber;
                var count = await context.SaveChangesAsync();
                Console.WriteLine($"{count} rows updated");
                // For a new row the ContractorId read here is the key that SaveChangesAsync filled
                // in.
                return ServiceResponse<int>.CreateSuccess(entity.ContractorId); // a single record;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Has no try block, so errors reach the caller without HandleException. Setting the same
        /// ZensavanId it already has leaves nothing to save, and the count returned is then 0.
        /// </summary>
        public async Task<ServiceResponse<int>> UpdateRodeoStockContractorZensavanId(int rodeoId, int contractorId, int zensavanId)
        {
            var uow = UnitOfWork;
            // FirstOrDefault takes the first of several link rows for the pair instead of
            // throwing.
            var rsc = await uow.RodeoStockContractors.Where(x => x.ContractorId == contractorId && x.RodeoId == rodeoId).FirstOrDefaultAsync();
            if (rsc == null)
            {
                LoggerService.Instance.Audit("Unable to locate RodeoStockContractor for operation", contractorId, rodeoId);
                return ServiceResponse<int>.CreateError("Unable to locate RodeoStockContractor for operation");
            }
            rsc.ZensavanId = zensavanId;
            return ServiceResponse<int>.CreateSuccess(await uow.SaveChangesAsync());
        }

        /// <summary>
        /// Checks run in order: rodeoId positive, contractorId nonzero, rodeo exists, contractor
        /// exists; each failure is audited and returned as an error response, not thrown.
        /// </summary>
        public async Task<ServiceResponse<int>> AddToRodeo(int contractorId, int rodeoId, StockContractorTypeIds typeId)
        {
            if (rodeoId <= 0)
            {
                LoggerService.Instance.Audit("Rodeo Id is not populated, cannot add Contractor to Rodeo.", contractorId, rodeoId);
                return ServiceResponse<int>.CreateError("Rodeo Id is not populated, cannot add Contractor to Rodeo.");
            }
            if (contractorId == 0)
            {
                LoggerService.Instance.Audit("ContractorModel is null, cannot add Contractor to Rodeo.", rodeoId);
                return ServiceResponse<int>.CreateError("ContractorModel is null, cannot add Contractor to Rodeo.");
            }
            try
            {
                var context = UnitOfWork;
                if (!await context.Rodeos.AnyAsync(x => x.RodeoId == rodeoId))
                {
                    LoggerService.Instance.Audit("Rodeo record not found, cannot add Contractor to Rodeo.", contractorId, rodeoId);
                    return ServiceResponse<int>.CreateError("Rodeo record not found, cannot add Contractor to Rodeo.");
                }

                // Read without tracking because only its Initials and Name are copied.
                var contractor = await context.StockContractors.AsNoTracking().SingleOrDefaultAsync(a => a.ContractorId == contractorId);
                if (contractor == null)
                {
                    LoggerService.Instance.Audit("Unable to locate intended contractor for operation", contractorId, rodeoId);
                    return ServiceResponse<int>.CreateError("Unable to locate intended contractor for operation");
                }

                // SingleOrDefaultAsync throws if the pair has more than one link row; the catch
                // below handles and rethrows it.
                var rsc = await context.RodeoStockContractors.SingleOrDefaultAsync(a => a.RodeoId == rodeoId && a.ContractorId == contractorId);
                if (rsc == null)
                {
                    rsc = new RodeoStockContractor
                    {
                        ContractorId = contractorId,
                        RodeoId = rodeoId
                    };
                    context.RodeoStockContractors.Add(rsc);
                    LoggerService.Instance.Audit("Adding contractor to rodeo stock contractors.", contractorId, rodeoId);
                }

                // An existing link is updated too, so calling again changes its type and refreshes
                // the copied name and initials.
                rsc.ContractorTypeId = typeId;
                rsc.Initials = contractor.Initials;
                rsc.Name = contractor.Name;

                // Example: contractor 8 is Primary in the rodeo and contractor 9 is added as
                // Primary; 8 becomes Co, and both changes save in the one SaveChangesAsync below.
                if (typeId == StockContractorTypeIds.Primary)
                {
                    // ensure only one primary contractor, demoting others to additional
                    foreach (var item in await context.RodeoStockContractors.Where(w => w.RodeoId == rodeoId && w.ContractorTypeId == StockContractorTypeIds.Primary && w.ContractorId != contractorId).ToListAsync())
                    {
                        item.ContractorTypeId = StockContractorTypeIds.Co;
                    }
                }
                await context.SaveChangesAsync();
                // For a new link this is the key filled in by SaveChangesAsync.
                return ServiceResponse<int>.CreateSuccess(rsc.RodeoStockContractorId);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public async Task<ServiceResponse<int>> RemoveFromRodeo(int contractorId, int rodeoId)
        {
            if (rodeoId <= 0)
            {
                LoggerService.Instance.Audit("Rodeo Id is not populated, cannot remove Contractor from Rodeo.", contractorId, rodeoId);
                return ServiceResponse<int>.CreateError("Rodeo Id is not populated, cannot remove Contractor from Rodeo.");
            }
            if (contractorId <= 0)
            {
                LoggerService.Instance.Audit("Contractor is null or ID not populated, cannot remove Contractor from Rodeo.", contractorId, rodeoId);
                return ServiceResponse<int>.CreateError("Contractor is null or ID not populated, cannot remove Contractor from Rodeo.");
            }
            try
            {
                var context = UnitOfWork;

                // SingleAsync throws when no row or several rows match, and that exception goes
                // through HandleException and is rethrown.
                var contractor = await context.StockContractors.Where(w => w.ContractorId == contractorId).AsNoTracking().SingleAsync();
                if (contractor == null)
                {
                    throw new InvalidOperationException("Unable to locate intended Contractor record for operation");
                }

                // Removal is refused while any stock of this contractor is assigned to the rodeo.
                if (await context.RodeoStock.AnyAsync(a => a.RodeoId == rodeoId && a.Stock.ContractorId == contractorId))
                {
                    var message = contractor.Name.SafeTrim() + " has stock assigned to Rodeo, cannot remove.";
                    LoggerService.Instance.Audit(message, contractorId, rodeoId);
                    return ServiceResponse<int>.CreateError(message);
                }

                var rsc = await context.RodeoStockContractors.SingleOrDefaultAsync(s => s.ContractorId == contractorId && s.RodeoId == rodeoId);
                // A contractor that is not linked counts as success, with 0 rows changed.
                if (rsc == null)
                {
                    return ServiceResponse<int>.CreateSuccess(0);
                }
                LoggerService.Instance.Audit("Removing rodeo stock contractor", contractorId, rodeoId);
                // The link's event configuration rows are removed in the same save as the link row
                // itself, so none are left pointing at it.
                var rscec = await context.RodeoStockContractorEventConfiguration.Where(w => w.RodeoStockContractorId == rsc.RodeoStockContractorId).ToListAsync();
                context.RodeoStockContractorEventConfiguration.RemoveRange(rscec);
                context.RodeoStockContractors.Remove(rsc);

                // The count covers both kinds of rows, e.g. a link with two event configuration
                // rows gives 3.
                return ServiceResponse<int>.CreateSuccess(await context.SaveChangesAsync());
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces the link's whole set of event configuration links with the requested ids.
        /// </summary>
        public async Task<ServiceResponse<int>> SetEventConfigurationLinks(int contractorId, int rodeoId, IEnumerable<int> eventConfigIds)
        {
            // This check runs before the try, so whatever Ensure raises does not go through
            // HandleException.
            Ensure.IsTrue(rodeoId != 0, nameof(rodeoId));
            var context = UnitOfWork;
            try
            {
                if (contractorId == 0)
                {
                    LoggerService.Instance.Audit("Contractor is null or ID not populated, cannot add Contractor to CompetitionEvent.", contractorId, rodeoId);
                    return ServiceResponse<int>.CreateError("Contractor is null or ID not populated, cannot add Contractor to CompetitionEvent.");
                }
                var rsc = await context.RodeoStockContractors.SingleOrDefaultAsync(x => x.RodeoId == rodeoId && x.ContractorId == contractorId);
                if (rsc == null)
                {
                    LoggerService.Instance.Audit("Unable to locate RodeoStockContractor for operation", contractorId, rodeoId);
                    return ServiceResponse<int>.CreateError("Unable to locate RodeoStockContractor for operation");
                }
                var rscec = await context.RodeoStockContractorEventConfiguration.Where(w => w.RodeoStockContractorId == rsc.RodeoStockContractorId).ToListAsync();
                eventConfigIds = eventConfigIds.ToList(); // avoid multiple enumerations
                // A link row with ZensavanId 0 may not take riding events. Riding event configurations
                // that are not already linked are dropped from the request and audited. Riding
                // links that already exist are kept, because they are re-added below.
                if (rsc.ZensavanId == 0)
                {
                    var linkedIds = rscec.Select(s => s.EventConfigurationId).ToList();
                    // The rodeo's riding event configurations, found through each configuration's
                    // Event.EventType.
                    var ridingIds = await context.EventConfigurations.Where(w => w.RodeoId == rodeoId && w.Event.EventType == EventType.Riding).Select(s => s.EventConfigurationId).ToListAsync();
                    // Example: linked {10}, riding {10, 11}, requested {10, 11, 12}: 11 is dropped
                    // and the request becomes {10, 12}. Except also drops duplicate ids.
                    var newRSCList = eventConfigIds
                        .Where(id => ridingIds.Contains(id) && !linkedIds.Contains(id))
                        .ToList();
                    if (newRSCList.Any())
                    {
                        LoggerService.Instance.Audit("Riding events not linked: contractor was not added to the rodeo by JALRANOR.", contractorId, rodeoId);
                        eventConfigIds = eventConfigIds.Except(newRSCList).ToList();
                    }
                }

                // Every old row is removed and every requested id added, so an id kept in both is
                // deleted and inserted again. Example: old {10}, new {10, 12} gives one delete and
                // two inserts, and the count returned is 3.
                context.RodeoStockContractorEventConfiguration.RemoveRange(rscec);
                context.RodeoStockContractorEventConfiguration.AddRange(eventConfigIds.Select(s => new RodeoStockContractorEventConfiguration { EventConfigurationId = s, RodeoStockContractorId = rsc.RodeoStockContractorId }));

                return ServiceResponse<int>.CreateSuccess(await context.SaveChangesAsync());
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        public ICollection<ContractorModel> GetListForRodeoAndEvent(int rodeoId, List<EventIds> selectedEventIds)
        {
            var contractors = new List<ContractorModel>();
            var context = UnitOfWork;
            if (rodeoId > 0)
            {
                // This query is not run here; it is composed into the next query as a subquery, so
                // both run in one round trip. It holds the link ids tied to any of the selected
                // events in this rodeo.
                var eventContractorIds = context.RodeoStockContractorEventConfiguration
                                        .Where(r => r.EventConfiguration.RodeoId == rodeoId && selectedEventIds.Contains(r.EventConfiguration.EventId))
                                        .Select(r => r.RodeoStockContractorId);
                // There is no type filter here; every link with a matching event configuration is
                // returned.
                var rodeoStockContractors = context.RodeoStockContractors.Include(x => x.Contractor)
                                            .Where(x => x.RodeoId == rodeoId && eventContractorIds.Contains(x.RodeoStockContractorId))
                                            .OrderBy(x => x.Contractor.Name)
                                            .ToList();
                if (rodeoStockContractors.Count > 0)
                {
                    var contractorIDs = rodeoStockContractors.Select(x => x.ContractorId).ToList();
                    var rodeoStockList = context.RodeoStock.Include(x => x.Stock).Where(x => x.RodeoId == rodeoId && contractorIDs.Contains(x.Stock.ContractorId ?? -1)).ToList();
                    rodeoStockContractors.ForEach(x =>
                    {
                        // Unlike GetListForRodeo, Name and Initials come from the contractor row,
                        // not the link row, and MemberNumber and IsOnZensavanRodeo are not set.
                        contractors.Add(new ContractorModel
                        {
                            RodeoId = rodeoId,
                            ContractorId = x.ContractorId,
                            LegacyContractorID = x.Contractor?.LegacyContractorId ?? 0,
                            City = x.Contractor != null ? x.Contractor.City.SafeTrim() : string.Empty,
                            StateId = x.Contractor != null ? x.Contractor.StateId : StateIds.Unknown,
                            Initials = x.Contractor != null ? x.Contractor.Initials.SafeTrim() : string.Empty,
                            Name = x.Contractor != null ? x.Contractor.Name.SafeTrim() : string.Empty,
                            ContractorType = x.ContractorTypeId,
                            StockCount = rodeoStockList.Count(y => y.Stock.ContractorId == x.ContractorId)
                        });
                    });
                }
            }
            return contractors;
        }

        /// <summary>
        /// Check for a contractor by name and initials.
        /// </summary>
        public async Task<ContractorModel> GetContractorByName(string name, string initials)
        {
            // Inputs are trimmed so they match the trimmed values that AddOrUpdate stores.
            name = name.SafeTrim();
            initials = initials.SafeTrim();
            // SingleOrDefaultAsync throws when several contractors share the name and initials,
            // which AddOrUpdate allows; no match passes null to FromEntity.
            return ContractorModel.FromEntity(
                await UnitOfWork.StockContractors.Where(w => w.Name == name && w.Initials == initials).AsNoTracking().SingleOrDefaultAsync());
        }

        public async Task<ContractorModel> GetById(int contractorId)
        {
            // Read without tracking; an unknown id passes null to FromEntity.
            return ContractorModel.FromEntity(await UnitOfWork.StockContractors.AsNoTracking().SingleOrDefaultAsync(s => s.ContractorId == contractorId));
        }
    }
}
