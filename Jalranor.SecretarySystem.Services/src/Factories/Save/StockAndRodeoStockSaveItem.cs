/*
 * Copies downloaded stock animals and their per-rodeo stock rows into the local database for one
 * rodeo. Save first loads the local contractors, stock and rodeo stock it may match against. It
 * then pairs each downloaded stock with a local one by contractor, brand, name and animal type,
 * creating or updating it and saving. Next it pairs each downloaded rodeo stock row with a local
 * one by stock and event, adds or updates it, and removes local rows the download no longer lists.
 * With PreviewOnly nothing is added, removed or saved. A StockPartial request also records every
 * match, change and conflict in PartialDownloadInfo, and each pass writes its counts to
 * DownloadSummary.
 */
using System;
using Jalranor.Common.Enum;
using System.Linq;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Services.Models;
using Stock = Jalranor.SecretarySystem.Data.Local.Entity.Stock;
using RodeoStock = Jalranor.SecretarySystem.Data.Local.Entity.RodeoStock;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Gets UnitOfWork, the returned Response, the warning and error helpers, and the
    /// NotInLocalDatabaseString and NotInDownloadString texts from SaveItemBase, since none of them
    /// is declared in this class.
    /// </summary>
    public class StockAndRodeoStockSaveItem : SaveItemBase, ISaveItem
    {
        /// <summary>
        /// Hands the unit of work to SaveItemBase; every query, AddRange, RemoveRange and
        /// SaveChangesAsync call in Save goes through that UnitOfWork.
        /// </summary>
        public StockAndRodeoStockSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }


        /// <summary>
        /// Fixed label for this save item, exposed through ISaveItem.
        /// </summary>
        public string Description
        {
            get { return "Stock"; }
        }

        /// <summary>
        /// Fixed ordering value exposed through ISaveItem; the method itself never reads it.
        /// </summary>
        public int Order
        {
            get { return 18; }
        }

        /// <summary>
        /// Runs the stock pass and then the rodeo stock pass, each ending in its own
        /// SaveChangesAsync when not previewing. Stock created in the first pass therefore has a
        /// database key before rodeo stock rows refer to it. Any exception from either pass is
        /// handed to CreateError and not rethrown, so the caller learns of problems only through
        /// the returned Response.
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            // One try covers both passes, so a failure in the stock pass also skips the rodeo
            // stock pass.
            try
            {


                // When true, each branch below also fills PartialDownloadInfo.StockPartial with
                // per-item match records. When false, only the database and the summary counts are
                // affected.
                var doStockPartial = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.StockPartial);

                // Distinct legacy contractor numbers found in the download. The list is empty when
                // the download has no contractors, and that switches the contractor query below to
                // its fallback.
                var legacyContractorIdsInDl = 
                    saveOperationArgs.DownloadedRodeoData.Contractors != null && 
                    saveOperationArgs.DownloadedRodeoData.Contractors.Count > 0 
                    ? saveOperationArgs.DownloadedRodeoData.Contractors
                        .Select(x => x.LegacyContractorID).Distinct().ToList()
                    : new List<int>();

                // Local contractors that downloaded stock can be matched against: those whose
                // LegacyContractorId appears in the download or, when the download has none, every
                // local contractor with a positive LegacyContractorId. Later lookups search this
                // in-memory list, not the database.
                var existingStockContractors =
                    legacyContractorIdsInDl.Count > 0 
                    ? UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                        .Where(x => legacyContractorIdsInDl.Contains(x.LegacyContractorId))
                        .ToList()
                    : UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                        .Where(x => x.LegacyContractorId > 0)
                        .ToList();

                // Local contractor keys, used only to narrow the stock query below.
                var existingStockContractorIds = existingStockContractors.Select(x => x.ContractorId).ToList();

                // Every local rodeo stock row for this rodeo, with its Stock included because the
                // removal passes read removedRS.Stock for contractor lookups and descriptions. Any
                // row here that no downloaded row matches becomes a removal candidate.
                var existingRodeoStockList = UnitOfWork.RodeoStock
                                                        .AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                                                        .Include(x => x.Stock)
                                                        .Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
                                                        .ToList();

                // Local stock owned by the contractors above. A null ContractorId is compared as
                // 0, so such stock is included only if some contractor key is 0. Stock created
                // during this call is not added to this list.
                var existingStock = UnitOfWork.Stock
                                                .AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                                                .Include(y => y.Contractor)
                                                .Where(x => existingStockContractorIds.Contains(x.ContractorId ?? 0))
                                                .ToList();

                // Keys of existing local stock that some downloaded stock matched. New stock has
                // key 0 here and is left out. The list feeds the Unchanged count.
                var findExistingStockIds = new List<int>();
                // Keys of matched existing stock whose fields this download changed; each key is
                // stored once.
                var actualUpdatedStockIds = new List<int>();
                // Keys of existing local rodeo stock rows matched by a downloaded row, used for
                // the rodeo stock Unchanged count.
                var findExistingRodeoStockIds = new List<int>();
                // Keys of existing rodeo stock rows whose fields the download changed.
                var actualUpdatedRodeoStockIds = new List<int>();

                // Maps a downloaded StockId to the local Stock entity it matched or that was
                // created for it. The rodeo stock pass resolves downloaded StockId values only
                // through this map, so stock skipped for contractor problems never gets rodeo
                // stock rows.
                var stockIdLookup = new Dictionary<int, Stock>();

                // The stock pass, its save and its summary run only when the download holds stock;
                // otherwise the Stock summary is not touched by this method.
                if (saveOperationArgs.DownloadedRodeoData.Stock != null && saveOperationArgs.DownloadedRodeoData.Stock.Count > 0)
                {
                    // New stock entities collected during the loop and added in one AddRange after
                    // it, outside preview only.
                    var addStock = new List<Stock>();
                    // Partial record for the current stock, replaced on each iteration. It stays
                    // null when doStockPartial is false, which is why every use below sits behind
                    // a doStockPartial test.
                    PartialDownloadStockEntryModel partialStockEntry = null;

                    foreach (var stock in saveOperationArgs.DownloadedRodeoData.Stock)
                    {
                        // Pairs the downloaded stock with its downloaded contractor by
                        // ContractorId. A null result sends the stock to the "not found in
                        // download data" conflict at the end of the loop.
                        var findContractorInDownload =
                            saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(
                                x => x.ContractorId == stock.ContractorId);

                        if (doStockPartial)
                        {
                            // StockMatch uses a nested object initializer without new, so its two
                            // properties are set on the StockMatch object the model already holds,
                            // not on a fresh one. The five related-entry lists start empty and are
                            // filled below.
                            partialStockEntry = new PartialDownloadStockEntryModel
                            {
                                StockMatch =
                                    {
                                        DownloadedEntry = stock,
                                        DownloadedEntryDescription = PartialDescription.GetPartialDescription(stock, findContractorInDownload)
                                    },
                                EventEntryMatches = new List<DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>>(),
                                RerideEntryMatches = new List<DownloadToLocalMatchModel<RerideEntry, Data.Local.Entity.RerideEntry>>(),
                                RerideHistoryMatches = new List<DownloadToLocalMatchModel<RerideHistory, Data.Local.Entity.RerideHistory>>(),
                                RideMatches = new List<DownloadToLocalMatchModel<RideResult, Data.Local.Entity.RideResult>>(),
                                ExhibitEntryMatches = new List<DownloadToLocalMatchModel<ExhibitEntry, Data.Local.Entity.ExhibitEntry>>()
                            };

                            //Check for Event Entries that contain the current stock
                            if (saveOperationArgs.DownloadedRodeoData.EventEntries != null && saveOperationArgs.DownloadedRodeoData.EventEntries.Count > 0)
                            {
                                // Downloaded event entries that refer to this stock by its
                                // downloaded StockId. Each one becomes a match record described
                                // with its competition event, the stock and its contractor.
                                var eventEntriesForStock = saveOperationArgs.DownloadedRodeoData.EventEntries.Where(x => x.StockId == stock.StockId).ToList();

                                if (eventEntriesForStock != null && eventEntriesForStock.Count > 0)
                                {
                                    foreach (var eventEntry in eventEntriesForStock)
                                    {
                                        // Competition event found by id in the downloaded data;
                                        // null when the id is not present there.
                                        var findCompetitionEvent =
                                            saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(
                                                x => x.CompetitionEventId == eventEntry.CompetitionEventId);

                                        //Add Competition event like UI does in ClientServices
                                        if (eventEntry.CompetitionEvent == null)
                                        {
                                            // Sets the navigation on the downloaded entry object
                                            // itself inside DownloadedRodeoData, so anything
                                            // reading that entry afterwards sees the event.
                                            eventEntry.CompetitionEvent = findCompetitionEvent;
                                        }

                                        // Only the downloaded side of this match is filled here.
                                        partialStockEntry.EventEntryMatches.Add(new DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>
                                        {
                                            DownloadedEntry = eventEntry,
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(eventEntry, findCompetitionEvent, stock, findContractorInDownload)
                                        });
                                    }
                                }
                            }

                            //Check for rerideEntry that contain the current stock
                            if (saveOperationArgs.DownloadedRodeoData.RerideEntries != null &&
                                saveOperationArgs.DownloadedRodeoData.RerideEntries.Count > 0)
                            {
                                // Same gathering as for event entries, applied to reride entries;
                                // their CompetitionEvent property is left as it was.
                                var rerideEntriesForStock =
                                    saveOperationArgs.DownloadedRodeoData.RerideEntries.Where(x => x.StockId == stock.StockId)
                                                                                        .ToList();
                                if (rerideEntriesForStock != null && rerideEntriesForStock.Count > 0)
                                {
                                    foreach (var rerideEntry in rerideEntriesForStock)
                                    {
                                        // Event lookup used only for the description text of the
                                        // reride match.
                                        var findCompetitionEvent =
                                            saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(
                                                x => x.CompetitionEventId == rerideEntry.CompetitionEventId);

                                        partialStockEntry.RerideEntryMatches.Add(new DownloadToLocalMatchModel
                                            <RerideEntry, Data.Local.Entity.RerideEntry>
                                        {
                                            DownloadedEntry = rerideEntry,
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(rerideEntry, findCompetitionEvent, stock, findContractorInDownload)
                                        });
                                    }
                                }
                            }

                            //Check for existing exhibit entry that contains the current stock
                            if (saveOperationArgs.DownloadedRodeoData.ExhibitEntries != null &&
                                saveOperationArgs.DownloadedRodeoData.ExhibitEntries.Count > 0)
                            {
                                // Same gathering for exhibit entries that reference this
                                // downloaded StockId.
                                var exhibitEntriesForStock =
                                    saveOperationArgs.DownloadedRodeoData.ExhibitEntries.Where(x => x.StockId == stock.StockId)
                                                                                            .ToList();

                                if (exhibitEntriesForStock != null && exhibitEntriesForStock.Count > 0)
                                {
                                    foreach (var exhibitEntry in exhibitEntriesForStock)
                                    {
                                        var findCompetitionEvent =
                                            saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(
                                                x => x.CompetitionEventId == exhibitEntry.CompetitionEventId);

                                        partialStockEntry.ExhibitEntryMatches.Add(new DownloadToLocalMatchModel
                                            <ExhibitEntry, Data.Local.Entity.ExhibitEntry>
                                        {
                                            DownloadedEntry = exhibitEntry,
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(exhibitEntry, findCompetitionEvent, stock, findContractorInDownload)
                                        });
                                    }
                                }
                            }

                            //Check for existing RerideHistory entry that contains the current stock
                            if (saveOperationArgs.DownloadedRodeoData.RerideHistories != null &&
                                saveOperationArgs.DownloadedRodeoData.RerideHistories.Count > 0)
                            {
                                // Same gathering for reride histories that reference this
                                // downloaded StockId.
                                var RerideHistoriesForStock =
                                    saveOperationArgs.DownloadedRodeoData.RerideHistories.Where(x => x.StockId == stock.StockId)
                                                                                            .ToList();

                                if (RerideHistoriesForStock != null && RerideHistoriesForStock.Count > 0)
                                {
                                    foreach (var rerideHistory in RerideHistoriesForStock)
                                    {
                                        var findCompetitionEvent =
                                            saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(
                                                x => x.CompetitionEventId == rerideHistory.CompetitionEventId);

                                        partialStockEntry.RerideHistoryMatches.Add(new DownloadToLocalMatchModel
                                            <RerideHistory, Data.Local.Entity.RerideHistory>
                                        {
                                            DownloadedEntry = rerideHistory,
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(rerideHistory, findCompetitionEvent, stock, findContractorInDownload)
                                        });
                                    }
                                }

                            }

                            //Check for existing Ride entry that contains the current stock
                            if (saveOperationArgs.DownloadedRodeoData.Rides != null && saveOperationArgs.DownloadedRodeoData.Rides.Count > 0)
                            {
                                // Same gathering for rides that reference this downloaded StockId.
                                var ridesForStock =
                                    saveOperationArgs.DownloadedRodeoData.Rides.Where(x => x.StockId == stock.StockId)
                                                                                .ToList();
                                if (ridesForStock != null && ridesForStock.Count > 0)
                                {
                                    foreach (var ride in ridesForStock)
                                    {
                                        var findCompetitionEvent =
                                            saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(
                                                x => x.CompetitionEventId == ride.CompetitionEventId);

                                        partialStockEntry.RideMatches.Add(new DownloadToLocalMatchModel<RideResult, Data.Local.Entity.RideResult>
                                        {
                                            DownloadedEntry = ride,
                                            DownloadedEntryDescription = PartialDescription.GetPartialDescription(ride, findCompetitionEvent, stock, findContractorInDownload)
                                        });
                                    }
                                }

                            }
                            // Added before matching, so the partial list holds one record per
                            // downloaded stock whatever the outcome. The match, conflict and
                            // update flags set below change this same object.
                            saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(partialStockEntry);
                        }

                        //Find Existing contractor if exists
                        if (findContractorInDownload != null)
                        {
                            // Resolves the downloaded contractor to a local one through the legacy
                            // contractor number, the key both sides share.
                            var findExistingContractor =
                                existingStockContractors.FirstOrDefault(
                                    x => x.LegacyContractorId == findContractorInDownload.LegacyContractorID);

                            if (findExistingContractor != null)
                            {
                                // A local stock matches when it has the same local contractor, the
                                // same brand and name after SafeTrim and upper-casing, and the
                                // same animal type. Example: local brand " ab " and name "Rocket"
                                // match downloaded "AB" and "rocket " from the same contractor and
                                // type. Delivery type, legacy id and the downloaded StockId play
                                // no part in matching.
                                var findExisting = existingStock.FirstOrDefault(
                                    x =>
                                        x.ContractorId == findExistingContractor.ContractorId &&
                                        x.Brand.SafeTrim().ToUpper() == stock.Brand.SafeTrim().ToUpper() &&
                                        x.Name.SafeTrim().ToUpper() == stock.Name.SafeTrim().ToUpper() &&
                                        x.AnimalTypeId == stock.AnimalTypeId);

                                if (findExisting == null)
                                {
                                    // New local stock copies the downloaded fields. A null animal
                                    // type or legacy id becomes 0, and ScoreServiceId keeps the
                                    // downloaded StockId. Its StockId is 0 at this point.
                                    findExisting = new Stock
                                    {
                                        ContractorId = findExistingContractor.ContractorId,
                                        Name = stock.Name,
                                        Brand = stock.Brand,
                                        DeliveryType = stock.DeliveryType,
                                        AnimalTypeId = stock.AnimalTypeId ?? 0,
                                        LegacyStockID = stock.LegacyStockID ?? 0,
                                        ScoreServiceId = stock.StockId
                                    };

                                    // Queued for the AddRange after the loop; in preview it is
                                    // never added to the context.
                                    addStock.Add(findExisting);

                                    if (doStockPartial)
                                    {
                                        // The local side shows the unsaved new entity, marked new,
                                        // with the fixed not-in-local-database text.
                                        partialStockEntry.StockMatch.LocalEntry = findExisting;
                                        partialStockEntry.StockMatch.LocalEntryDescription = NotInLocalDatabaseString;
                                        partialStockEntry.StockMatch.IsNew = true;
                                    }
                                }
                                else
                                {
                                    if (doStockPartial)
                                    {
                                        // The partial record receives ShallowCopy of the local
                                        // stock, taken before the field updates below are written
                                        // to findExisting.
                                        partialStockEntry.StockMatch.LocalEntry = findExisting.ShallowCopy();
                                        partialStockEntry.StockMatch.LocalEntryDescription =
                                            PartialDescription.GetPartialDescription(findExisting,
                                                findExistingContractor);
                                    }
                                }

                                // Compares the fields this step keeps in line with the download,
                                // using the same null-to-0 rule as creation. Stock created just
                                // above already carries these values, so only stock that existed
                                // before can reach the update branch.
                                if (findExisting.LegacyStockID != (stock.LegacyStockID ?? 0) ||
                                    findExisting.AnimalTypeId != (stock.AnimalTypeId ?? 0) ||
                                    findExisting.DeliveryType != stock.DeliveryType ||
                                    findExisting.ScoreServiceId != stock.StockId)
                                {
                                    // Readable names of the changed fields. A change in
                                    // ScoreServiceId alone leaves this list empty, yet the stock
                                    // still counts as updated. Example: local legacy id 0 and
                                    // downloaded 512, other fields equal, gives "Legacy Stock ID".
                                    var updateList = new List<string>();
                                    updateList.AddIfTrue(findExisting.LegacyStockID != (stock.LegacyStockID ?? 0), "Legacy Stock ID");
                                    updateList.AddIfTrue(findExisting.AnimalTypeId != (stock.AnimalTypeId ?? 0), "Animal Type");
                                    updateList.AddIfTrue(findExisting.DeliveryType != stock.DeliveryType, "Delivery Type");

                                    // Writes onto the loaded entity with no explicit update call.
                                    // The write reaches the database through the SaveChangesAsync
                                    // after the loop, which depends on the entity being tracked by
                                    // the context.
                                    findExisting.LegacyStockID = stock.LegacyStockID ?? 0;
                                    findExisting.AnimalTypeId = stock.AnimalTypeId ?? 0;
                                    findExisting.DeliveryType = stock.DeliveryType;
                                    findExisting.ScoreServiceId = stock.StockId;

                                    if (doStockPartial)
                                    {
                                        partialStockEntry.StockMatch.IsUpdated = true;
                                        partialStockEntry.StockMatch.UpdateDescription = updateList.ToMultiLineString(", ");
                                    }

                                    // Only stock with a key above 0 counts as updated, and each
                                    // key only once, even when several downloaded stock resolve to
                                    // the same local stock.
                                    if (findExisting.StockId > 0 && !actualUpdatedStockIds.Contains(findExisting.StockId))
                                    {
                                        actualUpdatedStockIds.Add(findExisting.StockId);
                                    }
                                }

                                // Records every matched existing stock, changed or not. The
                                // Unchanged count later subtracts the updated keys from this list.
                                if (findExisting.StockId > 0 && !findExistingStockIds.Contains(findExisting.StockId))
                                {
                                    findExistingStockIds.Add(findExisting.StockId);
                                }

                                // When two downloaded stock share a StockId, the entity found for
                                // the first one stays in the map.
                                if (!stockIdLookup.ContainsKey(stock.StockId))
                                {
                                    stockIdLookup.Add(stock.StockId, findExisting);
                                }


                            }
                            else
                            {
                                // The downloaded contractor has no local counterpart by legacy
                                // number, so the stock is neither created nor put in
                                // stockIdLookup. Any rodeo stock row for it later becomes a
                                // conflict too.
                                if (doStockPartial)
                                {
                                    partialStockEntry.StockMatch.IsConflict = true;
                                    partialStockEntry.StockMatch.ConflictDescription = string.Format("Contractor #{0} not found in local Database for Stock {1} {2}", 
                                        findContractorInDownload.LegacyContractorID, stock.Brand.SafeTrim(), stock.Name.SafeTrim());
                                }

                                // Logged whether or not a partial download was requested.
                                // AddWarningToResponseAndLog returns the response to keep, so
                                // Response is reassigned with each warning.
                                Response = AddWarningToResponseAndLog(Response, null,
                                    saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DataRequestDownloadStock_DataConflictDatabase,
                                    LogLevel.DatabaseWarning,
                                        string.Format("Contractor #{0} not found in local Database for Stock {1} {2}", findContractorInDownload.LegacyContractorID, stock.Brand.SafeTrim(), stock.Name.SafeTrim()));
                            }

                        }
                        else
                        {
                            // The stock's ContractorId matched no downloaded contractor, or is
                            // null and printed as "null". The stock is skipped in the same way as
                            // above.
                            if (doStockPartial)
                            {
                                partialStockEntry.StockMatch.IsConflict = true;
                                partialStockEntry.StockMatch.ConflictDescription = string.Format("Contractor ID {0} not found in download data for Stock {1} {2}",
                                    stock.ContractorId.HasValue ? stock.ContractorId.Value.ToString() : "null", stock.Brand.SafeTrim(), stock.Name.SafeTrim());
                            }

                            Response = AddWarningToResponseAndLog(Response, null,
                                saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DataRequestDownloadStock_DataConflictDatabase,
                                LogLevel.DatabaseWarning,
                                string.Format("Contractor ID {0} not found in download data for Stock {1} {2}",
                                stock.ContractorId.HasValue ? stock.ContractorId.Value.ToString() : "null", stock.Brand.SafeTrim(), stock.Name.SafeTrim()));
                        }

                    }

                    // Adds and saves only outside preview. Saving here, before the rodeo stock
                    // pass, gives new stock the keys that the StockId > 0 test there needs. In
                    // preview a new stock keeps key 0, so its rodeo stock rows are reported as
                    // conflicts.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        if (addStock != null && addStock.Count > 0)
                        {
                            UnitOfWork.Stock.AddRange(addStock);
                        }
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // New counts stock created, also in preview where none is saved. Updated
                    // counts changed existing stock, Deleted is 0 because this pass removes no
                    // stock, and Unchanged counts matched stock not updated. Example: 6 matched, 2
                    // of them changed and 1 created gives New 1, Updated 2, Unchanged 4.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Stock.PreviewOnly = saveOperationArgs.PreviewOnly;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Stock.New = addStock != null ? addStock.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Stock.Updated = actualUpdatedStockIds != null ? actualUpdatedStockIds.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Stock.Deleted = 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Stock.Unchanged = findExistingStockIds.Count(x => !actualUpdatedStockIds.Contains(x));
                }


                //Rode Stock Entries

                PartialDownloadStockEntryModel partialStockEntry2 = null;
                // Both variables hold the current partial record during the rodeo stock passes and
                // are assigned only when doStockPartial is true. A null rodeoStockEntry below
                // therefore means no partial record is kept. They are not reset between
                // iterations.
                PartialDownloadStockEntryModel rodeoStockEntry = null;

                // Rodeo stock pass for a download that lists rodeo stock; the else branch at the
                // end handles a download with none.
                if (saveOperationArgs.DownloadedRodeoData.RodeoStock != null && saveOperationArgs.DownloadedRodeoData.RodeoStock.Count > 0)
                {
                    // New rodeo stock rows, added in one AddRange after the loop, outside preview
                    // only.
                    var addRodeoStock = new List<RodeoStock>();

                    // Holds the ID of each local rodeo stock row that a downloaded row matched;
                    // local rows missing from it are removal candidates after the loop.
                    var existingFoundStockIDs = new List<int>();

                    foreach (var downloadRodeoStock in saveOperationArgs.DownloadedRodeoData.RodeoStock)
                    {
                        if (doStockPartial)
                        {
                            // The downloaded stock and contractor are looked up here only for
                            // description text; matching to local data goes through stockIdLookup
                            // below.
                            var findDownloadedStock =
                                saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(
                                    x => x.StockId == downloadRodeoStock.StockId);


                            var findContractorInDownload = findDownloadedStock != null
                                ? saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(
                                    x => x.ContractorId == findDownloadedStock.ContractorId)
                                : null;

                            // Reuses the record the stock pass made for this downloaded StockId. A
                            // record is created here only when none exists, for example when the
                            // download lists rodeo stock for a StockId absent from its stock list;
                            // DownloadedEntry is then null.
                            partialStockEntry2 =
                                saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(
                                    x =>
                                        x.StockMatch.DownloadedEntry != null &&
                                        x.StockMatch.DownloadedEntry.StockId == downloadRodeoStock.StockId);

                            if (partialStockEntry2 == null)
                            {
                                partialStockEntry2 = new PartialDownloadStockEntryModel
                                {
                                    StockMatch = new DownloadToLocalMatchModel<ScoreService.Entity.Stock, Data.Local.Entity.Stock>
                                    {
                                        DownloadedEntry =
                                            saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(
                                                x => x.StockId == downloadRodeoStock.StockId),
                                        DownloadedEntryDescription = PartialDescription.GetPartialDescription(findDownloadedStock, findContractorInDownload),
                                    }
                                };
                                saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(partialStockEntry2);
                            }

                            // The rodeo stock side is written onto the shared record, next to the
                            // stock match made earlier.
                            rodeoStockEntry = partialStockEntry2;

                            rodeoStockEntry.RodeoStockMatch.DownloadedEntry = downloadRodeoStock;
                            rodeoStockEntry.RodeoStockMatch.DownloadedEntryDescription =
                                PartialDescription.GetPartialDescription(findDownloadedStock, findContractorInDownload);

                        }

                        // Goes on only when the downloaded StockId resolved to a local stock that
                        // has a key. Unresolved stock (contractor problems) and, in preview, newly
                        // created stock fall to the conflict branch.
                        if (stockIdLookup.ContainsKey(downloadRodeoStock.StockId) && stockIdLookup[downloadRodeoStock.StockId].StockId > 0)
                        {
                            // Local contractor of the resolved stock, used only for the partial
                            // description.
                            var stockContractor =
                                existingStockContractors.FirstOrDefault(
                                    x => x.ContractorId == stockIdLookup[downloadRodeoStock.StockId].ContractorId);
                            // A local row matches on rodeo, local stock key and event, so the same
                            // animal in two events is two separate rows. The rodeo test repeats
                            // the filter of the load query.
                            var findExistingRodeoStock = existingRodeoStockList
                                .FirstOrDefault(x => 
                                    x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && 
                                    x.StockId == stockIdLookup[downloadRodeoStock.StockId].StockId &&
                                    x.EventId == downloadRodeoStock.EventId);

                            if (findExistingRodeoStock == null)
                            {
                                // The new row carries the stock key, the rodeo and the downloaded
                                // ID. TagNumber, EventId and InspectedStatus are filled by the
                                // comparison block below whenever the downloaded values differ
                                // from the new row's defaults.
                                findExistingRodeoStock = new RodeoStock
                                {
                                    StockId = stockIdLookup[downloadRodeoStock.StockId].StockId,
                                    Rodeo = saveOperationArgs.ExistingRodeo,
                                    ScoreServeId = downloadRodeoStock.ID
                                };

                                // Queued for the AddRange after the loop; never added in preview.
                                addRodeoStock.Add(findExistingRodeoStock);

                                if (rodeoStockEntry != null)
                                {
                                    rodeoStockEntry.RodeoStockMatch.IsNew = true;
                                    rodeoStockEntry.RodeoStockMatch.LocalEntry = findExistingRodeoStock;
                                    rodeoStockEntry.RodeoStockMatch.LocalEntryDescription = NotInLocalDatabaseString;
                                }

                            }
                            else
                            {
                                // Marks this local row as still present in the download so it
                                // escapes removal.
                                existingFoundStockIDs.Add(findExistingRodeoStock.ID);

                                if (rodeoStockEntry != null)
                                {
                                    rodeoStockEntry.RodeoStockMatch.LocalEntry = findExistingRodeoStock;
                                    rodeoStockEntry.RodeoStockMatch.LocalEntryDescription =
                                        PartialDescription.GetPartialDescription(stockIdLookup[downloadRodeoStock.StockId], stockContractor);
                                }
                            }

                            // Compares the fields kept in line with the download. For a matched
                            // row EventId is already equal because the lookup required it, so
                            // "Event" appears only for new rows.
                            if (findExistingRodeoStock.TagNumber != downloadRodeoStock.TagNumber ||
                                findExistingRodeoStock.EventId != downloadRodeoStock.EventId ||
                                findExistingRodeoStock.InspectedStatus != downloadRodeoStock.InspectedStatus ||
                                findExistingRodeoStock.ScoreServeId != downloadRodeoStock.ID)
                            {
                                var updateList = new List<string>();
                                updateList.AddIfTrue(findExistingRodeoStock.TagNumber != downloadRodeoStock.TagNumber, "Animal #");
                                updateList.AddIfTrue(findExistingRodeoStock.EventId != downloadRodeoStock.EventId, "Event");
                                updateList.AddIfTrue(findExistingRodeoStock.InspectedStatus != downloadRodeoStock.InspectedStatus, "Inspected");

                                findExistingRodeoStock.TagNumber = downloadRodeoStock.TagNumber;
                                findExistingRodeoStock.EventId = downloadRodeoStock.EventId;
                                findExistingRodeoStock.InspectedStatus = downloadRodeoStock.InspectedStatus;
                                findExistingRodeoStock.ScoreServeId = downloadRodeoStock.ID;

                                if (rodeoStockEntry != null)
                                {
                                    // Only rows with a key, which are existing ones, are flagged
                                    // updated. A new row gets an update description but keeps
                                    // IsUpdated false.
                                    rodeoStockEntry.RodeoStockMatch.IsUpdated = findExistingRodeoStock.ID > 0;
                                    rodeoStockEntry.RodeoStockMatch.UpdateDescription = updateList.ToMultiLineString(", ");
                                }

                                // The Updated count covers existing rows only, because new rows
                                // still have ID 0.
                                if (findExistingRodeoStock.ID > 0)
                                {
                                    actualUpdatedRodeoStockIds.Add(findExistingRodeoStock.ID);
                                }
                            }

                            // Every matched existing row, changed or not, for the Unchanged count.
                            if (findExistingRodeoStock.ID > 0 && !findExistingRodeoStockIds.Contains(findExistingRodeoStock.ID))
                            {
                                findExistingRodeoStockIds.Add(findExistingRodeoStock.ID);
                            }

                            // Points both new and existing rows at the rodeo object held in the
                            // arguments.
                            findExistingRodeoStock.Rodeo = saveOperationArgs.ExistingRodeo;
                        }
                        else
                        {
                            // No saved local stock exists for this downloaded StockId. The row is
                            // skipped, marked as a conflict in partial mode, and logged as a
                            // warning in every case.
                            if (rodeoStockEntry != null)
                            {
                                rodeoStockEntry.RodeoStockMatch.IsConflict = true;
                                rodeoStockEntry.RodeoStockMatch.ConflictDescription = string.Format(
                                    "Stock ID {0} for event {1} not found in local database to add RodeoStock record",
                                    downloadRodeoStock.StockId, downloadRodeoStock.EventId.ToString());
                            }

                            Response = AddWarningToResponseAndLog(Response, null,
                                saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DataRequestDownloadStock_DataConflictDatabase,
                                LogLevel.DatabaseWarning,
                                string.Format(
                                    "Stock ID {0} for event {1} not found in local database to add RodeoStock record",
                                    downloadRodeoStock.StockId, downloadRodeoStock.EventId.ToString()));

                        }


                    }

                    // This add happens before the removals, and the single save further down
                    // covers adds, updates and removals together.
                    if (!saveOperationArgs.PreviewOnly && addRodeoStock != null && addRodeoStock.Count > 0)
                    {
                        UnitOfWork.RodeoStock.AddRange(addRodeoStock);
                    }

                    //if download doesn't contain rodeo stock id, then delete from database if they are not found in the db
                    var removeRodeoStock =
                        existingRodeoStockList.Where(x => !existingFoundStockIDs.Contains(x.ID)).ToList();

                    // Local rows for this rodeo whose ID no downloaded row matched. Example: local
                    // rows 10, 11 and 12, with downloaded rows matching 10 and 12, leaves 11 as
                    // the only candidate.
                    if (removeRodeoStock != null && removeRodeoStock.Count > 0)
                    {
                        // In partial mode a candidate whose stock appears in
                        // LocalStockIDsWithRides is kept and reported as a conflict. Outside
                        // partial mode every candidate is removed with no such check.
                        if (doStockPartial)
                        {
                            var removeRodeoStockList = new List<RodeoStock>();

                            foreach (var removedRS in removeRodeoStock)
                            {
                                // Reads removedRS.Stock, which the Include on the rodeo stock
                                // query loaded.
                                var findExistingContractor =
                                    existingStockContractors.FirstOrDefault(
                                        x =>
                                            x.ContractorId == removedRS.Stock.ContractorId);

                                // Looks for the record the stock pass made for this local stock,
                                // keyed by StockMatch.LocalEntry. A stock absent from the download
                                // gets a new record that shows it as not in the download.
                                partialStockEntry2 =
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(
                                        x =>
                                            x.StockMatch.LocalEntry != null &&
                                            x.StockMatch.LocalEntry.StockId == removedRS.StockId);

                                if (partialStockEntry2 == null)
                                {
                                    // StockMatch keeps IsDeleted false because only the rodeo
                                    // assignment is removed here, never the stock itself.
                                    partialStockEntry2 = new PartialDownloadStockEntryModel
                                    {
                                        StockMatch = new DownloadToLocalMatchModel<ScoreService.Entity.Stock, Data.Local.Entity.Stock>
                                        {
                                            DownloadedEntry = null,
                                            DownloadedEntryDescription = NotInDownloadString,
                                            LocalEntry = removedRS.Stock,
                                            LocalEntryDescription =
                                                PartialDescription.GetPartialDescription(removedRS.Stock, findExistingContractor),
                                            IsDeleted = false
                                        },
                                        RodeoStockMatch = new DownloadToLocalMatchModel<ScoreService.Entity.RodeoStock, Data.Local.Entity.RodeoStock>
                                        {
                                            DownloadedEntry = null,
                                            DownloadedEntryDescription = NotInDownloadString,
                                            LocalEntry = removedRS,
                                            LocalEntryDescription =
                                                PartialDescription.GetPartialDescription(removedRS.Stock, findExistingContractor),
                                            IsDeleted = true
                                        }
                                    };
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(partialStockEntry2);
                                }

                                // Points the rodeo side of the record at the row being removed,
                                // replacing what the download loop may have written there.
                                rodeoStockEntry = partialStockEntry2;

                                if (rodeoStockEntry != null)
                                {
                                    rodeoStockEntry.RodeoStockMatch.LocalEntry = removedRS;
                                    rodeoStockEntry.RodeoStockMatch.LocalEntryDescription =
                                        PartialDescription.GetPartialDescription(removedRS.Stock, findExistingContractor);
                                }

                                // Stock tied to rides is kept. The message gives brand and name,
                                // or "ID #" plus the key when Stock is null, and adds "From " with
                                // the local contractor name when one is found.
                                if (saveOperationArgs.PartialDownloadInfo.LocalStockIDsWithRides.Contains(removedRS.StockId))
                                {
                                    rodeoStockEntry.RodeoStockMatch.IsConflict = true;
                                    rodeoStockEntry.RodeoStockMatch.ConflictDescription =
                                        string.Format("Unable to remove Stock {0}{1}{2} as it is tied to scores already",
                                            removedRS.Stock == null ? "ID #" + removedRS.StockId.ToString() : removedRS.Stock.Brand.SafeTrim(),
                                            removedRS.Stock != null ? removedRS.Stock.Name.SafeTrim() : string.Empty,
                                            removedRS.Stock != null && existingStockContractors.FirstOrDefault(x => x.ContractorId == removedRS.Stock.ContractorId) != null
                                            ? "From " + existingStockContractors.FirstOrDefault(x => x.ContractorId == removedRS.Stock.ContractorId).Name.SafeTrim() : string.Empty
                                            );
                                }
                                else
                                {
                                    // Only rows that pass the rides check are queued for removal.
                                    rodeoStockEntry.RodeoStockMatch.IsDeleted = true;
                                    removeRodeoStockList.Add(removedRS);
                                }
                            }


                            // Removal is queued only outside preview; the save after this block
                            // applies it.
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                UnitOfWork.RodeoStock.RemoveRange(removeRodeoStockList);
                            }
                        }
                        else
                        {
                            // Without partial mode every unmatched row is removed, with no rides
                            // check.
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                UnitOfWork.RodeoStock.RemoveRange(removeRodeoStock);
                            }
                        }
                    }

                    // Single save for the rodeo stock pass, covering new rows, field changes on
                    // loaded rows and removals.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // New counts rows created, Updated counts changed existing rows, Deleted
                    // counts the unmatched local rows found above, and Unchanged counts matched
                    // rows minus updated ones. Example: 4 matched, 1 changed, 2 created and 1
                    // unmatched gives New 2, Updated 1, Deleted 1, Unchanged 3.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.PreviewOnly = saveOperationArgs.PreviewOnly;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.New = addRodeoStock != null ? addRodeoStock.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.Updated = actualUpdatedRodeoStockIds != null ? actualUpdatedRodeoStockIds.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.Deleted = removeRodeoStock != null ? removeRodeoStock.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.Unchanged = findExistingRodeoStockIds.Count(x => !actualUpdatedRodeoStockIds.Contains(x));


                }
                else
                {
                    // The download lists no rodeo stock, so every local row for this rodeo is a
                    // removal candidate, with the same partial-mode rides check as above.
                    if (existingRodeoStockList != null && existingRodeoStockList.Count > 0)
                    {
                        //download has removed all rodeo stock so you need to remove all rodeo stock records that exist
                        if (doStockPartial)
                        {
                            var removelist = new List<RodeoStock>();
                            foreach (var removedRS in existingRodeoStockList)
                            {
                                // Local contractor of the row's stock, used for descriptions and
                                // the conflict message.
                                var findExistingContractor = existingStockContractors.FirstOrDefault(
                                        x =>
                                            x.ContractorId == removedRS.Stock.ContractorId);

                                // Reuses the record the stock pass made for this local stock, if
                                // any, by its LocalEntry key.
                                partialStockEntry2 =
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(
                                        x =>
                                            x.StockMatch.LocalEntry != null &&
                                            x.StockMatch.LocalEntry.StockId == removedRS.StockId);


                                if (partialStockEntry2 == null)
                                {
                                    // Neither side of a new record is flagged deleted up front;
                                    // the rides check below sets IsDeleted or IsConflict on the
                                    // rodeo side.
                                    partialStockEntry2 = new PartialDownloadStockEntryModel
                                    {
                                        StockMatch = new DownloadToLocalMatchModel<ScoreService.Entity.Stock, Data.Local.Entity.Stock>
                                        {
                                            LocalEntry = removedRS.Stock,
                                            LocalEntryDescription = PartialDescription.GetPartialDescription(removedRS.Stock, findExistingContractor),
                                            DownloadedEntry = null,
                                            DownloadedEntryDescription = NotInDownloadString
                                        },
                                        RodeoStockMatch = new DownloadToLocalMatchModel<ScoreService.Entity.RodeoStock, Data.Local.Entity.RodeoStock>
                                        {
                                            LocalEntry = removedRS,
                                            LocalEntryDescription = PartialDescription.GetPartialDescription(removedRS.Stock, findExistingContractor)
                                        }
                                    };
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(partialStockEntry2);

                                }

                                rodeoStockEntry = partialStockEntry2;

                                //Is linked to scores Stock and rodeo stock cannot be deleted
                                if (saveOperationArgs.PartialDownloadInfo.LocalStockIDsWithRides.Contains(removedRS.StockId))
                                {
                                    rodeoStockEntry.RodeoStockMatch.IsConflict = true;
                                    rodeoStockEntry.RodeoStockMatch.ConflictDescription =
                                        string.Format("Unable to remove Stock {0}{1}{2} as it is tied to scores already",
                                                removedRS.Stock == null ? "ID #" + removedRS.StockId.ToString() : removedRS.Stock.Brand.SafeTrim(),
                                                removedRS.Stock != null ? removedRS.Stock.Name.SafeTrim() : string.Empty,
                                                removedRS.Stock != null && existingStockContractors.FirstOrDefault(x => x.ContractorId == removedRS.Stock.ContractorId) != null
                                                ? "From " + existingStockContractors.FirstOrDefault(x => x.ContractorId == removedRS.Stock.ContractorId).Name.SafeTrim() : string.Empty
                                        );
                                }
                                else
                                {
                                    // Only rows without rides are queued for removal.
                                    rodeoStockEntry.RodeoStockMatch.IsDeleted = true;
                                    removelist.Add(removedRS);
                                }


                            }

                            // Removal is queued only outside preview.
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                UnitOfWork.RodeoStock.RemoveRange(removelist);
                            }
                        }
                        else
                        {
                            // Without partial mode every local row for this rodeo is removed, with
                            // no rides check.
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                UnitOfWork.RodeoStock.RemoveRange(existingRodeoStockList);
                            }

                        }

                        // Applies the removals; nothing is saved in preview.
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            await UnitOfWork.SaveChangesAsync();
                        }

                        // Nothing is new, updated or unchanged here. Deleted is the count of all
                        // local rows loaded for this rodeo.
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.PreviewOnly = saveOperationArgs.PreviewOnly;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.New = 0;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.Updated = 0;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.Deleted = existingRodeoStockList != null ?
                            existingRodeoStockList.Count : 0;
                        saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStock.Unchanged = 0;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception from either pass ends here. It is reported through CreateError
                // with the rodeo id, and the method still returns Response instead of throwing.
                CreateError(exc, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Stock:");
            }

            // Response carries the warnings added by both passes.
            return Response;
        }
    }
}
