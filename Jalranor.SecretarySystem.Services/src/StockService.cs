namespace Jalranor.SecretarySystem.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using System.Threading.Tasks;

    using Jalranor.Common.Comparers;
    using Jalranor.Common.Data.Contracts;
    using Jalranor.Common.Enum;
    using Jalranor.Common.Logging;
    using Jalranor.Common.Util;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Extensions;
    using Jalranor.SecretarySystem.Services.Models;

    /// <summary>
    /// Wrapper for getting Stock Data
    /// </summary>
    public class StockService : ServiceBase, IStockService
    {
        private async Task<int> Update(RodeoStock rodeoStock)
        {
            try
            {
                LoggerService.Instance.Audit("Updating rodeo stock", rodeoStock);
                var uow = this.UnitOfWork;
                var existing = await uow.RodeoStock.Include(nameof(RodeoStock.Stock)).FirstOrDefaultAsync(r => r.ID == rodeoStock.ID);
                if (existing != null)
                {
                    existing.Name = rodeoStock.Name;
                    existing.DeliveryType = rodeoStock.DeliveryType;
                    // An empty incoming brand falls back to the brand on the incoming Stock, which
                    // must then be non-null or this line throws.
                    existing.Brand = string.IsNullOrEmpty(rodeoStock.Brand) ? rodeoStock.Stock.Brand : rodeoStock.Brand;
                    // Stock fields are copied only when both sides carry a Stock. Otherwise only
                    // the rodeo-level fields above change.
                    if (existing.Stock != null && rodeoStock.Stock != null)
                    {
                        existing.Stock.AnimalTypeId = rodeoStock.Stock.AnimalTypeId;
                        existing.Stock.Brand = rodeoStock.Stock.Brand;
                        existing.Stock.ContractorId = rodeoStock.Stock.ContractorId;
                    }

                    await uow.SaveChangesAsync();
                }

                // The incoming ID is returned even when no row matched and nothing was saved.
                return rodeoStock.ID;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }
        }

        private async Task<int> Update(Stock stock)
        {
            try
            {
                LoggerService.Instance.Audit("Updating stock", stock);
                var uow = this.UnitOfWork;
                var existing = await uow.Stock.FirstOrDefaultAsync(r => r.StockId == stock.StockId);
                if (existing != null)
                {
                    existing.Name = stock.Name;
                    existing.DeliveryType = stock.DeliveryType;
                    existing.AnimalTypeId = stock.AnimalTypeId;
                    existing.Brand = stock.Brand;
                    existing.ContractorId = stock.ContractorId;
                    await uow.SaveChangesAsync();
                }

                // The incoming StockId is returned whether or not a matching row existed.
                return stock.StockId;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Search through all stock to find a match.
        /// </summary>
        /// <param name="stock">The stock to search for.</param>
        /// <returns>The stock record if found, else null.</returns>
        public Task<Stock> Find(Stock stock)
        {
            // A positive StockId matches by key alone; a StockId of exactly 0 matches by animal
            // type, contractor and trimmed case-insensitive brand instead, with a null brand
            // compared as an empty one. A negative StockId matches nothing, so the call returns
            // null.
            return this.UnitOfWork.Stock.FirstOrDefaultAsync(x => ((stock.StockId > 0 && x.StockId == stock.StockId) ||
                                       (stock.StockId == 0 && (int)x.AnimalTypeId == (int)stock.AnimalTypeId &&
                                        x.ContractorId == stock.ContractorId &&
                                        (x.Brand ?? "").Trim().Equals((stock.Brand ?? "").Trim(),
                                            StringComparison.InvariantCultureIgnoreCase))));
        }

        /// <summary>
        /// Find a single stock item
        /// </summary>
        /// <param name="stockId">The stock ID (not the rodeo stock ID)</param>
        /// <param name="eventId">The event ID.</param>
        /// <returns>The stock item if found, null if not.</returns>
        public async Task<Stock> Find(int stockId, EventIds eventId)
        {
            // Several rows may match for the same stock, rodeo and event; only the first one is
            // used.
            var item = (await this.FindRodeoStockAsync(stockId, eventId)).FirstOrDefault();
            return item?.GetStock();
        }

        /// <summary>
        /// The lookup is scoped to the current application rodeo, not to a rodeo passed in by the
        /// caller.
        /// </summary>
        private async Task<List<RodeoStock>> FindRodeoStockAsync(int stockId, EventIds eventId)
        {
            return await this.UnitOfWork.RodeoStock.Include(rs => rs.Stock)
                              .Where(rs => rs.StockId == stockId && rs.RodeoId == ApplicationState.RodeoId && rs.EventId == eventId).ToListAsync();
        }

        /// <summary>
        /// Add or update a stock record
        /// </summary>
        /// <param name="item">The stock item.</param>
        /// <returns>The response item populated with stock ID or response message.</returns>
        public async Task<ServiceResponse<int>> AddOrUpdateStock(StockModel item)
        {
            return await this.AddOrUpdateStock(item, EventIds.Unknown);
        }

        /// <summary>
        /// Add or update a list of stock records
        /// </summary>
        /// <param name="item">The stock item.</param>
        /// <param name="eventIds">The list of event IDs</param>
        /// <returns>The response item populated with stock ID or response message.</returns>
        public async Task<ServiceResponse<int>> AddOrUpdateStock(StockModel item, List<EventIds> eventIds)
        {
            // This is the default result when eventIds is empty: success with Result -1, and
            // nothing saved. Processing stops at the first failing event, and the earlier events
            // keep their saves.
            var response = new ServiceResponse<int>()
            {
                Success = true, 
                Message = string.Empty, 
                Result = -1
            };
            
            foreach (var eventId in eventIds)
            {
                response = await this.AddOrUpdateStock(item, eventId);
                if (!response.Success)
                {
                    return response;
                }
            }

            // return last response if success
            return response;
        }

        /// <summary>
        /// Add or update a stock record
        /// </summary>
        /// <param name="item">The stock item.</param>
        /// <param name="eventId">The event this is saving for.</param>
        /// <returns>The response item populated with stock ID or response message.</returns>
        public async Task<ServiceResponse<int>> AddOrUpdateStock(StockModel item, EventIds eventId)
        {
            // Result stays -1 when the work fails before a record is written.
            var response = new ServiceResponse<int>() { Success = true, Message = string.Empty, Result = -1 };
            try
            {
                if (item.AnimalTypeId == AnimalTypeIds.Horse || item.AnimalTypeId == AnimalTypeIds.Steer)
                {
                    // using stock representation, there could be different contractors in different names, need to save for all of them.
                    // FindRodeoStockAsync will get the existing stock based on Animal type/Contractor/Brand.
                    var tmpStock = await this.FindRodeoStockAsync(item.StockRepresentation, eventId) ??
                                   new List<RodeoStock>();
                    // The list comes back empty or null-coalesced when nothing matches. A blank
                    // record is appended only when no existing row is for this event, so the loop
                    // below always runs at least once and the same code path both inserts and
                    // updates.
                    if (tmpStock.All(r => r.EventId != eventId))
                    {
                        // add a blank record to do the update without a conditional to add or update
                        tmpStock.Add(new RodeoStock(){RodeoId = ApplicationState.RodeoId});
                    }

                    foreach (var rodeoStock in tmpStock)
                    {
                        // The stock lookup runs on every pass, so each rodeo stock row is tied to
                        // the same Stock record found by key or by type, contractor and brand.
                        // When nothing is found, the incoming representation itself becomes the
                        // entity that gets inserted.
                        var stock = await this.Find(item.StockRepresentation);
                        if (stock == null)
                        {
                            stock = item.StockRepresentation;
                        }
                        
                        if (rodeoStock.Name != item.Name)
                        {
                            rodeoStock.Name = item.Name.SafeTrim();
                        }

                        if (stock.AnimalTypeId != item.AnimalTypeId)
                        {
                            stock.AnimalTypeId = item.AnimalTypeId;
                        }

                        if (rodeoStock.Brand != item.Brand)
                        {
                            rodeoStock.Brand = item.Brand.SafeTrim();
                        }

                        if (stock.Brand != item.Brand)
                        {
                            stock.Brand = item.Brand.SafeTrim();
                        }

                        if (stock.ContractorId != item.ContractorId)
                        {
                            stock.ContractorId = item.ContractorId;
                        }

                        if (rodeoStock.DeliveryType != item.DeliveryType)
                        {
                            rodeoStock.DeliveryType = item.DeliveryType;
                        }

                        // The Stock row must be saved before the RodeoStock row, because a new
                        // Stock only receives its generated StockId on save, and that key is
                        // copied onto rodeoStock.StockId just below.
                        if (stock.StockId > 0)
                        {
                            rodeoStock.StockId = await this.Update(stock);
                        }
                        else
                        {
                            var uow = this.UnitOfWork;
                            stock.EventId = eventId;
                            uow.Stock.Add(stock);
                            await uow.SaveChangesAsync();
                            rodeoStock.StockId = stock.StockId;
                        }

                        // A record with ID 0 is the blank placeholder added above. It gets this
                        // event's id and is inserted, while an existing row is updated through the
                        // RodeoStock overload. Either way, response.Result holds the RodeoStock
                        // ID, not the StockId.
                        if (rodeoStock.ID > 0)
                        {
                            response.Result = await this.Update(rodeoStock);
                        }
                        else
                        {
                            var uow = this.UnitOfWork;
                            rodeoStock.EventId = eventId;
                            uow.RodeoStock.Add(rodeoStock);
                            await uow.SaveChangesAsync();
                            response.Result = rodeoStock.ID;
                        }

                        // The model is written back with the Stock key so that callers such as
                        // LinkToRodeoEvent can use item.StockId after the save.
                        item.StockId = rodeoStock.StockId;
                    }
                }
                else
                {
                    // Non-horse/steer stock: use the existing rodeo stock record for this event, or create one
                    // from the stock representation, then keep the contractor/brand of
                    // a. Stock
                    // b. RodeoStock
                    // in sync with the item.
                    var tmpStock = await this.FindRodeoStockAsync(item.StockId, eventId);
                    var findStock = await this.Find(item.StockRepresentation);
                    RodeoStock rodeoStock;
                    
                    // With no rodeo stock row for this StockId and event, a new one is built
                    // around the representation. StockId -1 sends it down the insert branch below,
                    // and adding it also inserts its Stock through the navigation property.
                    if (tmpStock == null || tmpStock.Count <= 0)
                    {
                        // default to the contractor/brand:
                        rodeoStock = new RodeoStock(){ Stock = item.StockRepresentation, StockId = -1, RodeoId = ApplicationState.RodeoId, EventId = eventId };
                    }
                    else
                    {
                        rodeoStock = tmpStock.FirstOrDefault();
                    }
                    
                    // rodeoStock.Stock is dereferenced without a check. An existing row loaded by
                    // FindRodeoStockAsync has Stock included, and a new row has the representation
                    // assigned, so it is only null if that representation is null.
                    if (rodeoStock.Stock.AnimalTypeId != item.AnimalTypeId)
                    {
                        rodeoStock.Stock.AnimalTypeId = item.AnimalTypeId;
                    }

                    // both Stock.Brand and RodeoStock.Brand needs to change together to keep them in sync
                    rodeoStock.Stock.Brand = item.Brand.SafeTrim();
                    rodeoStock.Brand = item.Brand.SafeTrim();
                    // findStock is tracked by the same unit of work, so its brand change is
                    // written by whichever SaveChangesAsync runs next in this branch.
                    if (findStock != null)
                    {
                        // Need to update the stock in the database as well
                        findStock.Brand = item.Brand.SafeTrim();
                    }
                    
                    if (rodeoStock.Stock.ContractorId != item.ContractorId)
                    {
                        rodeoStock.Stock.ContractorId = item.ContractorId;
                    }

                    rodeoStock.Stock.EventId = eventId;
                    
                    // For an existing row, the RodeoStock overload of Update copies the type,
                    // brand and contractor onto the tracked Stock as well. For a new row, the
                    // Stock graph is inserted along with it, and the generated ID becomes the
                    // result.
                    if (rodeoStock.StockId > 0)
                    {
                        response.Result = await this.Update(rodeoStock);
                    }
                    else
                    {
                        var uow = this.UnitOfWork;
                        uow.RodeoStock.Add(rodeoStock);
                        await uow.SaveChangesAsync();
                        response.Result = rodeoStock.ID;
                    }
                    
                    // After the insert, StockId carries the generated Stock key, which replaces
                    // the -1 placeholder.
                    item.StockId = rodeoStock?.StockId ?? 0;
                } // horse/steer stock switch
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                response.Success = false;
                // When the exception came from a first insert, the item may still have StockId 0
                // or -1, so the message reads "adding"; otherwise it reads "updating".
                var op = item.StockId > 0 ? "updating" : "adding";
                response.Message = "Error " + op + " or updating the stock";
            }

            return response;
        }

        /// <summary>
        /// Find a rodeo stock record using a stock item.
        /// </summary>
        /// <param name="search">The stock to search for.</param>
        /// <param name="eventId">The event ID.</param>
        /// <returns>A list of rodeo stock records if found, else null.</returns>
        private async Task<List<RodeoStock>> FindRodeoStockAsync(Stock search, EventIds eventId)
        {
            var stockItem = await this.Find(search);
            if (stockItem == null)
            {
                return null;
            }

            // there could be many using this stock record
            return await this.FindRodeoStockAsync(stockItem.StockId, eventId);
        }

        private List<StockModel> OrderStockList(List<RodeoStock> list, bool orderByEntry = false)
        {
            // The result is null, not an empty list, when the input is null or empty. Callers must
            // allow for this.
            List<StockModel> finalList = null;
            if (list != null && list.Count > 0)
            {
                if (!orderByEntry)
                {
                    // order by the display order of the stock's event
                    list = list.OrderBy(x => x.Event?.DisplayOrder ?? 1)
                               .ThenBy(
                                   x => x.Stock?.Contractor != null ? x.Stock.Contractor.Name : string.Empty)
                               .ThenBy(x => x.Stock != null ? x.Stock.Brand : string.Empty,
                                   MixedAlphaIntStringComparers.MixedAlphaIntStringComparer)
                               .ThenBy(x => x.Stock != null ? x.Name : string.Empty).ToList();
                }
                else
                {
                    // order is usually driven by entries.
                    list = list.OrderBy(l => l.ID).ToList();
                }

                finalList = list
                            .Select(x => new StockModel
                            {
                                RodeoId = x.RodeoId,
                                StockId = x.StockId, // the Stock Table PK ID
                                EventId = x.EventId,
                                AnimalNumber = x.TagNumber,
                                InspectedStatus = x.InspectedStatus,
                                Event = x.Event,
                                Name = string.IsNullOrEmpty(x.Name) ? x.Stock.Name : x.Name,
                                Brand = string.IsNullOrEmpty(x.Brand) ? x.Stock.Brand : x.Brand,
                                ContractorId = x.Stock.ContractorId.GetValueOrDefault(),
                                Contractor = x.Stock.Contractor.GetModel(),
                                AnimalTypeId = x.Stock.AnimalTypeId,
                                DeliveryType = x.DeliveryType == DeliveryType.Unassigned
                                                   ? x.Stock.DeliveryType
                                                   : x.DeliveryType,
                                Active = true,
                                AttachedToRodeo = true
                            }).ToList();
            }

            return finalList;
        }

        /// <summary>
        /// Gets the list of stock associated with the supplied rodeo and events
        /// </summary>
        /// <param name="contractorId">Id of the contractor the stock belongs to</param>
        /// <param name="rodeoId">Id of the rodeo</param>
        /// <param name="eventIds">The list of Event ids we are to grab the stock entries for</param>
        /// <returns>List of Stock Models</returns>
        public async Task<ServiceResponse<ICollection<StockModel>>> GetListForContractor(
            int contractorId,
            int? rodeoId,
            List<EventIds> eventIds)
        {
            var response = new ServiceResponse<ICollection<StockModel>>()
                           {
                               Success = true,
                               Message = string.Empty,
                               Result = null
                           };
            try
            {
                var qry = this.UnitOfWork.RodeoStock.Include(s => s.Stock)
                              .Include(s => s.Stock.Contractor)
                              .Include(s => s.Event)
                              .Where(x => x.Stock.ContractorId == contractorId &&
                                          (rodeoId == null || x.RodeoId == rodeoId));

                // A null or empty eventIds means no event filter is applied.
                if (eventIds != null && eventIds.Any())
                {
                    qry = qry.Where(s => eventIds.Contains(s.EventId));
                }

                var list = await qry.ToListAsync();
                var finalList = this.OrderStockList(list);

                // populate Is In Rodeo for each event from the events collection.
                // ReSharper disable once PossibleNullReferenceException
                if (eventIds != null)
                {
                    await this.PopulateRelatedRideEntries(finalList, rodeoId, eventIds);
                }
                
                response.Result = finalList;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Delete stock by contractor Id; UI allows deletion of a contractor with stock not assigned
        /// </summary>
        /// <param name="contractorId">Contractor Id being deleted</param>
        /// <returns>Returns 0 if stock is assigned to a rodeo; else 1 if all goes well</returns>
        public async Task<ServiceResponse<int>> DeleteStockForContractor(int contractorId)
        {
            var response = new ServiceResponse<int>() { Success = true, Message = string.Empty, Result = 1 };
            var uow = this.UnitOfWork;
            // Any rodeo link for this contractor's stock blocks the whole delete, with Result 0.
            // The count runs synchronously against the database.
            var stockCount = uow.RodeoStock.Include(s => s.Stock)
                                      .Include(s => s.Stock.Contractor)
                                      .Count(x => x.Stock.ContractorId == contractorId);
            if (stockCount > 0)
            {
                response.Success = false;
                response.Message = "Stock Assigned";
                response.Result = 0;
            }
            else
            {
                ////Stock Not assigned to rodeo so delete all stock for a contractor
                var table = uow.Stock.Where(s => s.ContractorId == contractorId);
                // RemoveRange enumerates the query and marks every matching Stock row as deleted.
                // The single save that follows removes them together.
                uow.Stock.RemoveRange(table);
                await uow.SaveChangesAsync();
            }

            return response;
        }

        /// <summary>
        /// Delete stock item for remove button on stock screen.
        /// </summary>
        /// <param name="stockId">Stock Id (the stock table PK) being deleted</param>
        /// <returns>Returns 1</returns>
        public async Task<ServiceResponse<int>> DeleteFromStockTable(int stockId)
        {
            var response = new ServiceResponse<int>() { Success = true, Message = string.Empty, Result = 1 };
            var uow = this.UnitOfWork;
            // A missing record is not reported: the result is still 1 with Success true.
            var stockRecord = await uow.Stock.Where(s => s.StockId == stockId).FirstOrDefaultAsync();
            if (stockRecord != null)
            {
                uow.Stock.Remove(stockRecord);
                await uow.SaveChangesAsync();
            }

            return response;
        }

        /// <summary>
        /// Get all stock entries for specific events with rodeo ID
        /// </summary>
        /// <param name="rodeoId">The rodeo Id</param>
        /// <param name="eventIds">A list of event IDs</param>
        /// <param name="combineStockInMultipleEvents">Whether to combine the stock between all of the events</param>
        /// <param name="showAllStock">Whether to show all stock or just that attached to rodeo</param>
        /// <returns>Response containing list of stock models</returns>
        public async Task<ServiceResponse<ICollection<StockModel>>> GetListForRodeo(
            int rodeoId,
            List<EventIds> eventIds,
            bool combineStockInMultipleEvents, 
            bool showAllStock)
        {
            var response = new ServiceResponse<ICollection<StockModel>>()
                           {
                               Success = true,
                               Message = string.Empty,
                               Result = null
                           };
            try
            {
                var list = this.UnitOfWork.RodeoStock.Include(s => s.Stock)
                              .Include(s => s.Stock.Contractor)
                              .Include(s => s.Event)
                              .Include(s => s.Stock.Contractor)
                              .Where(x => x.RodeoId == rodeoId && eventIds.Contains(x.EventId) && x.Stock.Active == true)
                              .ToList();
                // Only the first row for each StockId is kept. The rows are in query order, so the
                // surviving event row is whichever one the database returned first.
                if (combineStockInMultipleEvents && list != null && list.Any())
                {
                    // combine stock records if there are multiple (will be multiple for 1 contractor and multiple contractors when cow pony used)
                    var tmpList = new List<RodeoStock>();
                    foreach (var stockId in list.Select(x => x.StockId).Distinct().ToList())
                    {
                        tmpList.Add(list.FirstOrDefault(x => x.StockId == stockId));
                    }

                    list = tmpList;
                }

                // The rows are ordered by RodeoStock ID rather than by display order.
                var finalList = this.OrderStockList(list, true);
                
                if (showAllStock)
                {
                    // add any missing stock items from all stock assigned to the rodeo.
                    finalList = finalList ?? new List<StockModel>();
                    // Stock already in the rodeo list is left out, so each StockId appears once.
                    // The added items carry AttachedToRodeo false.
                    var all = (await this.GetAllStockByAnimalType(rodeoId, eventIds)).Where(x => !(from s in finalList select s.StockId).Contains(x.StockId)).ToList();
                    finalList.AddRange(all);
                }
                
                await this.PopulateRelatedRideEntries(finalList, rodeoId, eventIds);
                response.Result = finalList;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Get full stock list not anchored to rodeo. The interface will filter and only 
        /// add stock not already included by GetListForRodeo.
        /// </summary>
        /// <param name="rodeoId">The rodeo Id</param>
        /// <param name="eventIds">A list of event IDs</param>
        /// <returns>List of stock models</returns>
        public async Task<List<StockModel>> GetAllStockByAnimalType(int rodeoId, List<EventIds> eventIds)
        {
            // show only contractors checked, and only those. 
            List<int> contractors = await this.UnitOfWork.RodeoStockContractors.Where(x => x.RodeoId == rodeoId).Select(x => x.ContractorId).ToListAsync();
            var stock = new List<Stock>();
            
            // Only contractors checked for this rodeo are included. A stock row with no contractor
            // is treated as contractor 0.
            if (eventIds.Contains(EventIds.Steer) || eventIds.Contains(EventIds.Barrel))
            {
                // permanent cattle, barrel horse will have the same animal type as these but do not have event ids where
                // anchored to rodeo
                stock = await this.UnitOfWork.Stock.Where(x => (int)x.AnimalTypeId == 1 && 
                                                               contractors.Contains(x.ContractorId ?? 0) 
                                                               && x.Active == true).Include(x => x.Contractor).ToListAsync();
            }

            if (eventIds.Contains(EventIds.CowHorse))
            {
                // cow horse is different from the other two horse shows in that it is shared among contractors and
                // are chosen in each event.
                var horseStock = await this.UnitOfWork.Stock.Where(x => (int)x.AnimalTypeId == 2 && 
                                                                        contractors.Contains(x.ContractorId ?? 0) 
                                                                        && x.Active == true)
                                           .Include(x=>x.Contractor).ToListAsync();
                stock.AddRange(horseStock);
            }
            
            return stock.Select(x => new StockModel
            {
                RodeoId = rodeoId,
                StockId = x.StockId,
                EventId = x.EventId,
                Name = x.Name,
                Brand = x.Brand,
                ContractorId = x.ContractorId.GetValueOrDefault(),
                Contractor = x.Contractor.GetModel(),
                AnimalTypeId = x.AnimalTypeId,
                DeliveryType = x.DeliveryType,
                Active = x.Active,
                AttachedToRodeo = false
            }).ToList();
        }

        /// <summary>
        /// Mark whether this stock item is in a secretary ride list.
        /// </summary>
        /// <param name="list">The list of stock models.</param>
        /// <param name="rodeoId">The rodeo ID.</param>
        /// <param name="eventIds">The event IDs.</param>
        public async Task<bool> PopulateRelatedRideEntries(List<StockModel> list, int? rodeoId, List<EventIds> eventIds)
        {
            var trueEventEntries = new List<EventEntry>();
            var stockIds = list?.Select(x => x.StockId).ToList();
            if (stockIds != null && stockIds.Count > 0)
            {
                // A null or empty event list turns off the event filter on every query below. A
                // null rodeoId turns off the rodeo filter, except in the reride history join,
                // where ee.RodeoId == null only matches rows without a rodeo.
                var skipEventCheck = eventIds == null || !eventIds.Any();
                var uow = this.UnitOfWork;
                
                // Stock ids are compared with a null StockId treated as 0, so entries without
                // stock never match the positive ids of saved stock.
                var entryEvents = await uow.EventEntries.Include(x => x.CompetitionEvent).Include(x => x.CompetitionEvent.Competition).Include(x => x.Member)
                                         .Where(
                                             x => (rodeoId == null || x.RodeoId == rodeoId) && stockIds.Contains(x.StockId ?? 0) &&
                                                  (skipEventCheck || eventIds.Contains(x.CompetitionEvent.EventId)))
                                         .ToListAsync();
                var rideResults = await uow.Rides.Include(x => x.CompetitionEvent).Include(x => x.CompetitionEvent.Competition).Include(x => x.Member)
                                               .Where(
                                                   x =>
                                                       (rodeoId == null || x.RodeoId == rodeoId) && stockIds.Contains(x.StockId ?? 0) &&
                                                       (skipEventCheck || eventIds.Contains(x.CompetitionEvent.EventId))).ToListAsync();
                                                   
                var rerideEntries = await uow.RerideEntries.Include(x => x.CompetitionEvent).Include(x => x.CompetitionEvent.Competition)
                                                 .Where(
                                                     x =>
                                                         (rodeoId == null || x.RodeoId == rodeoId) &&
                                                         stockIds.Contains(x.StockId) &&
                                                         (skipEventCheck || eventIds.Contains(x.CompetitionEvent.EventId)))
                                                 .ToListAsync();
                                                     
                var exhibitEntries = await uow.ExhibitEntries.Include(x => x.CompetitionEvent).Include(x => x.CompetitionEvent.Competition)
                                                  .Where(
                                                      x =>
                                                          (rodeoId == null || x.RodeoId == rodeoId) &&
                                                          stockIds.Contains(x.StockId) &&
                                                          (skipEventCheck || eventIds.Contains(x.CompetitionEvent.EventId)))
                                                  .ToListAsync();
                var rerideHistories = await (from ee in uow.EventEntries
                                             join rh in uow.RerideHistories on ee.EventEntryId equals rh.EventEntryId
                                             where stockIds.Contains(ee.StockId ?? 0) && ee.RodeoId == rodeoId &&
                                                   (skipEventCheck || eventIds.Contains(ee.CompetitionEvent.EventId))
                                             select rh)
                                               .Include(h => h.Stock)
                                               .ToListAsync();

                // only count trues, not team events, team events show entry as added, not their history.
                foreach (var e in entryEvents)
                {
                    EventIds[] trEvents = { EventIds.TR, EventIds.TRHD, EventIds.TRHL };
                    // Team roping entries without a team are skipped. Any other entry is added
                    // unless one with the same stock and team is already held, but that duplicate
                    // check applies only when the current entry is itself a team roping event.
                    if (e.TeamId != null || !trEvents.Contains(e.CompetitionEvent.EventId))
                    {
                        if (!trueEventEntries.Any(x => x.StockId == e.StockId && x.TeamId == e.TeamId && trEvents.Contains(e.CompetitionEvent.EventId)))
                        {
                            trueEventEntries.Add(e);
                        }
                    }
                }
                
                list.ForEach(x =>
                             {
                                 x.Name = x.Name.SafeTrim();
                                 x.Brand = x.Brand.SafeTrim();

                                 // add the true events here, reconstruct stock history from event history.
                                 x.EventEntries = trueEventEntries.Where(
                                     y => y.StockId == x.StockId).ToList();
                                 x.RerideEntries = rerideEntries.Where(y => y.StockId == x.StockId).ToList();
                                 x.ExhibitEntries = exhibitEntries.Where(y => y.StockId == x.StockId).ToList();
                                 // Declined reride histories are excluded both from the list and
                                 // from the participation test. A stock counts as participated
                                 // when it has any ride result or any reride that was not
                                 // declined.
                                 x.RerideHistories = rerideHistories.Where(y => y.StockId == x.StockId && !y.WasDeclined).Distinct().ToList();
                                 x.HasParticipated = rideResults.Any(y => y.StockId == x.StockId) ||
                                                     rerideHistories.Any(y => y.StockId == x.StockId && !y.WasDeclined);
                             });
            }
            
            // The result is always true, including when the list is null or empty and nothing is
            // populated.
            return true;
        }
        
        /// <summary>
        /// Get StockId from Rodeo Stock table
        /// </summary>
        /// <param name="rodeoStockId">RodeoStock Id</param>
        /// <returns>StockId</returns>
        public async Task<int?> GetStockIdFromRodeoStockIdAsync(int rodeoStockId)
        {
            return (await this.UnitOfWork.RodeoStock.FirstOrDefaultAsync(s => s.ID == rodeoStockId))?.StockId;
        }

        /// <summary>
        /// Gets the list of stock linked to a given set of competition events. IDs are the unique base competition event Ids. 
        /// </summary>
        /// <param name="competitionEventIds">List of competition event Ids</param>
        /// <returns>List of Rodeo stock</returns>
        public async Task<List<RodeoStock>> GetByCompetitionEventAsync(List<int> competitionEventIds)
        {
            var uow = this.UnitOfWork;
            // This query is not run on its own. It becomes a subquery of the RodeoStock query
            // below, so only one database round trip happens. The results are limited to the
            // current application rodeo.
            var stockIds = uow.EventEntries.Where(
                                     e => e.CompetitionEventId > 0 
                                          && competitionEventIds.Contains(e.CompetitionEventId.Value) 
                                          && e.StockId.HasValue)
                                 .Select(e => e.StockId.Value)
                                 .Distinct();
            return await uow.RodeoStock.Where(rs => stockIds.Contains(rs.StockId) && rs.RodeoId == ApplicationState.RodeoId).Include(rs => rs.Stock).ToListAsync();
        }
        
        /// <summary>
        /// Gets the list of stock linked to a given set of competition events for reride
        /// </summary>
        /// <param name="competitionEventIds">List of competition event Ids</param>
        /// <returns>List of Rodeo stock</returns>
        public async Task<List<RodeoStock>> GetRerideStockByCompetitionEventAsync(List<int> competitionEventIds)
        {
            var uow = this.UnitOfWork;
            var competitionEvents = uow.CompetitionEvents.AsNoTracking().Where(x => competitionEventIds.Contains(x.CompetitionEventId)).ToList();
            var masterEvents = new List<CompetitionEvent>();
            foreach (var ce in competitionEvents)
            {
                // A section row other than 0 is swapped for its level-0 master with the same
                // rodeo, event, competition, go number and go type. If no master exists, null is
                // added, and the Select below will then throw.
                if (ce.SectionNumber != 0)
                {
                    // wrong event was returned which can happen when scratched is followed by reride. The wrong one will
                    // be the child level event though the event belongs on the first level.
                    var masterEvt = this.UnitOfWork.CompetitionEvents.FirstOrDefault(c =>
                                                              c.RodeoId == ce.RodeoId &&
                                                              c.EventId == ce.EventId &&
                                                              c.CompetitionId == ce.CompetitionId &&
                                                              c.GoNumber == ce.GoNumber && c.GoType == ce.GoType &&
                                                              c.SectionNumber == 0);
                    masterEvents.Add(masterEvt);
                    continue;
                }
                
                masterEvents.Add(ce);
            }

            competitionEventIds = masterEvents.Select(x => x.CompetitionEventId).ToList(); 
            var stockIds = uow.RerideEntries.Where(e => e.CompetitionEventId > 0 && competitionEventIds.Contains(e.CompetitionEventId.Value)).Select(e => e.StockId).Distinct();
            // First() throws when competitionEventIds matched no events. Only rodeo stock rows for
            // the first master's event are returned.
            var evtId = masterEvents.First().EventId;
            return await uow.RodeoStock.Where(rs => stockIds.Contains(rs.StockId) && rs.RodeoId == ApplicationState.RodeoId && rs.EventId == evtId).ToListAsync();
        }
        
        /// <summary>
        /// Linked added stock item to rodeo
        /// </summary>
        /// <param name="stock">The stock item to link to the rodeo.</param>
        /// <param name="rodeoId">The rodeo ID</param>
        /// <param name="eventIds">The event IDs this stock will be saved for.</param>
        /// <param name="doSave">Whether to save changes in this call</param>
        /// <param name="alreadyInRodeoIsError">sets the return to false if stock already exists in rodeo and event and is an error to let the UI know</param>
        /// <returns>0 on successfully linking an item to the rodeo.</returns>
        public async Task<ServiceResponse<int>> LinkToRodeoEvent(StockModel stock, int rodeoId, List<EventIds> eventIds, bool doSave, bool alreadyInRodeoIsError) 
        {
            var response = new ServiceResponse<int> { Success = true, Message = string.Empty, Result = 0 };
            try
            {
                // Each guard returns a failed response before any database access, in the order
                // rodeo, stock, events.
                if (rodeoId <= 0)
                {
                    response.Success = false;
                    response.Message = "Rodeo Id is not populated, cannot add stock to Rodeo.";
                    return response;
                }

                if (stock == null)
                {
                    response.Success = false;
                    response.Message = "Stock is null, cannot add stock to Rodeo.";
                    return response;
                }

                if (eventIds == null || !eventIds.Any())
                {
                    response.Success = false;
                    response.Message = "No event specified, cannot add stock to Rodeo";
                    return response;
                }

                var uow = this.UnitOfWork;
                var rodeoExists = uow.Rodeos.FirstOrDefault(x => x.RodeoId == rodeoId);
                if (rodeoExists == null)
                {
                    response.Success = false;
                    response.Message = "Rodeo record not found, cannot add stock to Rodeo.";
                    return response;
                }
                
                // The duplicate check runs only for stock not yet saved (StockId 0). It is found
                // by type, contractor and brand, and it fails only when some of the requested
                // events are already linked but not all of them.
                if (alreadyInRodeoIsError && stock.StockId == 0)
                {
                    // need to explicitly find if stock was non-null. for cases where the danger of returning false
                    // if the supplied stock does not exist (existing stock, it will flip to existing so don't use this
                    // flag with 0 stock id).
                    // or, for existing since it was saved already
                    var findStock = await this.Find(stock.StockRepresentation);
                    if (findStock != null && findStock.StockId > 0)
                    {
                        var findRodeoStockList = uow.RodeoStock
                            .Where(x => x.RodeoId == rodeoId && 
                                        x.StockId == findStock.StockId &&
                                        eventIds.Contains(x.EventId)).ToList();
                        if (findRodeoStockList != null)
                        {
                            // if any match, return error
                            if (findRodeoStockList.Any(x => x.ID > 0))
                            {
                                var eventsExisting = (from x in findRodeoStockList select x.EventId).ToList();
                                bool foundAll = true;
                                foreach (var ev in eventIds)
                                {
                                    if (eventsExisting == null ||!(eventsExisting.Contains(ev)))
                                    {
                                        foundAll = false;
                                    }
                                }
                                
                                if (!foundAll)
                                {
                                    response.Success = false;
                                    response.Message = "This contractor/brand already exists in this event";
                                    return response;
                                }
                            }
                        }    
                    }
                }
                
                // The save has to come first, because it writes the resolved Stock key back to
                // stock.StockId, which the link query below depends on. A non-positive result is
                // treated as a failure.
                if (doSave)
                {
                    response = await this.AddOrUpdateStock(stock);
                    if (response.Success && response.Result <= 0)
                    {
                        response.Success = false;
                        response.Message = "Stock ID is 0 after update, cannot add stock to Rodeo.";
                        return response;
                    }
                }

                if (response.Success)
                {
                    var rodeoStockList = uow.RodeoStock
                        .Where(x => x.RodeoId == rodeoId && x.StockId == stock.StockId && eventIds.Contains(x.EventId)).ToList();
                    var eventsToAdd = new List<EventIds>();

                    // Only events with no existing row are added. For example, when requesting
                    // Steer and Barrel with Steer already linked, only a Barrel row is created.
                    if (rodeoStockList != null && rodeoStockList.Any(x => x.ID > 0))
                    {
                        var eventsExisting = (from x in rodeoStockList select x.EventId).ToList();
                        foreach (var ev in eventIds)
                        {
                            if (eventsExisting == null ||!(eventsExisting.Contains(ev)))
                            {
                                eventsToAdd.Add(ev);
                            }
                        }
                    }
                    else
                    {
                        eventsToAdd.AddRange(eventIds);
                    }

                    if (eventsToAdd.Any())
                    {
                        foreach (var ev in eventsToAdd)
                        {
                            var rodeoStockEvents = new RodeoStock()
                            {
                                ID = 0, 
                                RodeoId = rodeoId, 
                                StockId = stock.StockId, 
                                Brand = stock.Brand, 
                                EventId = ev, 
                                InspectedStatus = stock.InspectedStatus
                            };
                            
                            uow.RodeoStock.Add(rodeoStockEvents);
                        }
                    }
                    else if (alreadyInRodeoIsError)
                    {
                        // used to not return error here and go ahead and allow the save even if was not dirty.
                        // however if called with this flag, then it is expected by the caller to be
                        // a. a user action
                        // b. have been previously failing and therefore came from a fail prompt which means it's
                        //    not clean
                        // 
                        // but what we found was sometimes the user was not asked mistakenly so we add the option to 
                        // return false here with a message instead of just saving.
                        response.Success = false;
                        response.Message = "This contractor/brand already exists in this event";
                        return response;
                    }
                    else if (rodeoStockList != null && rodeoStockList.Any())
                    {
                        // for existing
                        foreach (var item in rodeoStockList)
                        {
                            if (item.TagNumber != stock.AnimalNumber || item.InspectedStatus != stock.InspectedStatus)
                            {
                                item.TagNumber = stock.AnimalNumber;
                                item.InspectedStatus = stock.InspectedStatus;
                            }
                        }
                    }

                    // On success, Result becomes the number of rows saved. It can be 0 when
                    // nothing changed, which matches the documented success value.
                    response.Result = await uow.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }
            
            return response;
        }

        /// <summary>
        /// Unlink all items that are selected and in a list
        /// </summary>
        /// <param name="stock">The list of stock items.</param>
        /// <param name="rodeoId">The rodeo ID</param>
        /// <param name="eventIds">The event IDs this item is to be removed from (all events the stock should no longer be linked too)</param>
        /// <returns>0 on success unlinking an item to the rodeo.</returns>
        public async Task<ServiceResponse<int>> UnlinkAllFromRodeoEvent(List<StockModel> stock, int rodeoId, List<EventIds> eventIds)
        {
            var response = new ServiceResponse<int> { Success = true, Message = string.Empty, Result = 0 };
            if (stock == null || stock.Count <= 0)
            {
                response.Success = false;
                response.Message = "Stock List is empty.";
            }
            else
            {
                foreach (var item in stock)
                {
                    // Processing stops at the first failure, and items already unlinked stay
                    // unlinked. The response returned is the last one produced.
                    response = await this.UnlinkFromRodeoEvent(item, rodeoId, eventIds);
                    if (!response.Success)
                    {
                        break;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Unlink added stock item from rodeo
        /// </summary>
        /// <param name="stock">The stock item to unlink from the rodeo.</param>
        /// <param name="rodeoId">The rodeo ID</param>
        /// <param name="eventIds">The event IDs this item is to be removed from (all events the stock should no longer be linked too)</param>
        /// <returns>0 on success unlinking an item to the rodeo.</returns>
        public async Task<ServiceResponse<int>> UnlinkFromRodeoEvent(StockModel stock, int rodeoId, List<EventIds> eventIds)
        {
            var response = new ServiceResponse<int> { Success = true, Message = string.Empty, Result = 0 };
            try
            {
                if (rodeoId <= 0)
                {
                    response.Success = false;
                    response.Message = "Rodeo Id is not populated, cannot remove stock from Rodeo.";
                    return response;
                }

                if (stock == null || stock.StockId <= 0)
                {
                    response.Success = false;
                    response.Message = "Stock is null or ID not populated, cannot remove stock from Rodeo.";
                    return response;
                }

                // This relies on the HasParticipated value on the model the caller passes in, as
                // set by PopulateRelatedRideEntries. It is not checked again against the database
                // here.
                if (stock.HasParticipated)
                {
                    response.Success = false;
                    response.Message = "Stock has participated. Cannot remove stock from Rodeo.";
                    return response;
                }
                
                var uow = this.UnitOfWork;

                // in event entries, set the stockId to null.
                var eventEntries = uow.EventEntries.Where(
                    x => x.RodeoId == rodeoId &&
                         x.StockId == stock.StockId).ToList();
                foreach (var entry in eventEntries)
                {
                    entry.Stock = null;
                    entry.StockId = null;
                    uow.EventEntries.AddOrUpdate(entry);
                }

                // remove from reride entries
                var rerideEntries =
                    uow.RerideEntries.Where(
                        x => x.RodeoId == rodeoId &&
                             x.StockId == stock.StockId).ToList();
                if (rerideEntries != null && rerideEntries.Any())
                {
                    uow.RerideEntries.RemoveRange(rerideEntries);
                }

                // remove from rodeo stock
                var rodeoStockList = uow.RodeoStock
                                         .Where(x => x.RodeoId == rodeoId && x.StockId == stock.StockId && eventIds.Contains(x.EventId)).ToList();
                if (rodeoStockList != null && rodeoStockList.Any())
                {
                    uow.RodeoStock.RemoveRange(rodeoStockList);
                }

                response.Result = await uow.SaveChangesAsync();
                response.Message = "Stock deleted successfully.";
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }

            return response;
        }
        
        /// <summary>
        /// Checks if stock is used in other events
        /// </summary>
        /// <param name="stock">the stock object</param>
        /// <param name="rodeoId">the current rodeo id</param>
        /// <returns>true if yes, false if not</returns>
        public async Task<ServiceResponse<Stock>> IsStockInOtherEvents(Stock stock, int rodeoId)
        {
            var response = new ServiceResponse<Stock>() { Success = true, Message = string.Empty, Result = null };
            try
            {
                var localStock = await this.Find(stock);
                if (localStock == null || localStock.StockId <= 0)
                {
                    response.Result = null;
                    response.Success = false;
                    response.Message = "Stock is null or ID not populated.";
                    return response;
                }

                // Success here means the stock is linked to some event of the rodeo, not that the
                // check ran. The found stock is returned either way.
                response.Success = await this.UnitOfWork.RodeoStock.AnyAsync(
                                       x => x.RodeoId == rodeoId &&
                                            x.StockId == localStock.StockId);
                response.Result = localStock;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }

            return response;
        }

        /// <summary>
        ///  Checks if stock is duplicate
        /// </summary>
        /// <param name="stock">the stock object</param>
        /// <returns>true if yes, false if not</returns>
        public async Task<ServiceResponse<bool>> IsDuplicateBrand(Stock stock)
        {
            var response = new ServiceResponse<bool>() { Success = true, Message = string.Empty, Result = false };
            if (stock == null || stock.StockId == 0)
            {
                response.Success = false;
                response.Message = "Stock is null or ID not populated.";
                return response;
            }

            try
            {
                // Brands are compared trimmed and case-insensitively within the same contractor,
                // excluding the record itself. Both stock.Brand and the stored brands are
                // dereferenced by this expression.
                var stockCount = await this.UnitOfWork.Stock.CountAsync(
                                     x => x.ContractorId == stock.ContractorId &&
                                          x.StockId != stock.StockId &&
                                          x.Brand.Trim().Equals(stock.Brand.Trim(), StringComparison.InvariantCultureIgnoreCase));
                                 
                response.Result = stockCount > 0;
                return response;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Adds a draw maintenance stock record to the database if it does not already exist.
        /// </summary>
        /// <param name="rodeoId">The rodeo ID.</param>
        /// <param name="eventId">The event ID.</param>
        /// <param name="model">The model with the stock details.</param>
        /// <returns>The rodeo stock record.</returns>
        public async Task<RodeoStock> AddToRodeoStock(int rodeoId, EventIds eventId, DrawMaintenanceItemModel model)
        {
            var uow = this.UnitOfWork;
            try
            {
                // if drawing was added with a new stock ID, there is already a record in
                // rodeoStock table. If drawing was assigned to an existing, rodeo stock table does not have the item yet
                var rodeoStock = await uow.RodeoStock.AsNoTracking().Where(
                    x => x.RodeoId == rodeoId &&
                         x.EventId == eventId &&
                         x.StockId == model.StockId).FirstOrDefaultAsync();
                if (rodeoStock == null)
                {
                    // add to rodeoStock so can be kept for this rodeo and updated based on the rodeo info.
                    var newItemModel = new RodeoStock();
                    newItemModel.Brand = model.StockBrand;
                    newItemModel.RodeoId = rodeoId;
                    // model.StockId must have a value, or this throws.
                    newItemModel.StockId = model.StockId.Value;
                    newItemModel.EventId = eventId;
                    // The delivery code text is converted to the enum through its description
                    // attribute.
                    newItemModel.DeliveryType = EnumerateUtil.GetEnumFromDescription<DeliveryType>(model.DeliveryCode);
                    newItemModel.Name = model.StockName;
                    newItemModel.TagNumber = model.TagNumber;
                    uow.RodeoStock.Add(newItemModel);
                    await uow.SaveChangesAsync();
                    return newItemModel;
                }

                return rodeoStock;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Adds a stock record to the database if it does not already exist.
        /// </summary>
        /// <param name="rodeoId">The rodeo ID.</param>
        /// <param name="eventId">The event ID.</param>
        /// <param name="stock">The stock enumerable list</param>
        /// <returns>The number of records added</returns>
        public async Task<int> AddToRodeoStock(int rodeoId, EventIds eventId, IEnumerable<StockModel> stock)
        {
            var uow = this.UnitOfWork;
            
            // don't trust the selected list from the UI to keep unique
            var picked = stock.GroupBy(x => x.StockId).Select(g => g.First()).ToList();
            var pickedIds = picked.Select(x => x.StockId).ToList();
            var existingIds = await uow.RodeoStock.AsNoTracking().Where(
                    x => x.RodeoId == rodeoId &&
                         x.EventId == eventId &&
                         pickedIds.Contains(x.StockId)).Select(x => x.StockId).ToListAsync();
            int added = 0;
            foreach (var item in picked.Where(x => !existingIds.Contains(x.StockId)))
            {
                uow.RodeoStock.Add(new RodeoStock()
                {
                    RodeoId = rodeoId,
                    StockId = item.StockId,
                    EventId = eventId,
                    Brand = item.Brand.SafeTrim(),
                    Name = item.Name.SafeTrim(),
                    DeliveryType = item.DeliveryType,
                    InspectedStatus = item.InspectedStatus
                });
                added++;
            }

            // The save runs only when something was added, and the count of new rows is returned.
            if (added > 0)
            {
                await uow.SaveChangesAsync();
            }

            return added;
        }

        /// <summary>
        /// Gets the stock name from either rode stock, or if not there, the passed in object
        /// </summary>
        /// <param name="rodeoId">The rodeo ID</param>
        /// <param name="theStock">The stock object</param>
        /// <returns>The name</returns>
        public async Task<string> GetStockName(int rodeoId, Stock theStock)
        {
            // get the rodeo stock record for this stock in the rodeo
            var eventStock =
                await this.UnitOfWork.RodeoStock.AsNoTracking().Where(
                              x => x.StockId == theStock.StockId &&
                                   x.RodeoId == rodeoId)
                          .FirstOrDefaultAsync();
            if (eventStock != null)
            {
                // The first rodeo row from any event is used, and its name is returned even when
                // it is null or empty.
                return eventStock.Name;
            }
            
            return theStock.Name;
        }
    }
}
