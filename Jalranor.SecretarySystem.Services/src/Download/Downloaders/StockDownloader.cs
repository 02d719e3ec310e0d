/*
 * Downloads rodeo stock rows for the destination rodeo and links each one to a local Stock row and
 * contractor, creating the Stock row when no match exists. For each item, Process runs after the
 * base processing and fills the public list properties from the database. It then resolves the
 * contractor and stock, adds missing contractor-event links and saves. AppliesTo can clear
 * DeleteRecords, which changes how Copy, Process and GetItemsToDeleteCriteria behave.
 * FinalProcessing, skipped on restore, deactivates stock of the downloaded contractors that no
 * source item names and updates the rodeo's tag-number flag.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Contracts;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Contractor = Jalranor.SecretarySystem.Data.Local.Entity.Contractor;
using Stock = Jalranor.SecretarySystem.Data.Local.Entity.Stock;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// The five list properties act as caches shared by every Process call on this instance; each
    /// is reloaded only while null or empty, so an empty query result is queried again for the next
    /// item.
    /// </summary>
    public class StockDownloader : DownloaderBase<RodeoStockModel, RodeoStock>
    {
        public List<Contractor> StockContractors { get; set; }
        public List<Contractor> AllContractors { get; set; }
        public List<Stock> Stock { get; set; }
        public List<RodeoStockContractor> RodeoStockContractors { get; set; }
        public List<EventConfiguration> EventConfigurations { get; set; }


        public StockDownloader(
            ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Replace mode is the default; AppliesTo turns it off for the stock-only and
            // partial-stock download types.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.Stock;

        protected override RestoreAction RestoreAction => RestoreAction.Stock;
        /// <summary>
        /// Loads each cache without change tracking, filtered to DestinationRodeoId where the query
        /// has a rodeo id. StockContractors holds the Contractor of each rodeo-contractor link for
        /// the destination rodeo, while RodeoStockContractors holds the links themselves.
        /// </summary>
        private async Task EnsureDataRetreivedAsync()
        {
            if (StockContractors == null || !StockContractors.Any())
            {
                StockContractors = await UnitOfWork.RodeoStockContractors
                    .AsNoTracking()
                    .Include(c => c.Contractor)
                    .Where(c => c.RodeoId == DestinationRodeoId)
                    .Select(c => c.Contractor)
                    .ToListAsync();
            }

            if (AllContractors == null || !AllContractors.Any())
            {
                // Not filtered by rodeo; FindContractor falls back to this list when the rodeo's
                // contractors have no match.
                AllContractors = await UnitOfWork.StockContractors
                .AsNoTracking()
                .ToListAsync();
            }

            if (Stock == null || !Stock.Any())
            {
                Stock = await UnitOfWork.Stock
                .AsNoTracking()
                .Include(s => s.Contractor)
                .ToListAsync();
            }

            if (RodeoStockContractors == null || !RodeoStockContractors.Any())
            {
                RodeoStockContractors = await UnitOfWork.RodeoStockContractors
                .AsNoTracking()
                .Where(x => x.RodeoId == DestinationRodeoId)
                .ToListAsync();
            }

            if (EventConfigurations == null || !EventConfigurations.Any())
            {
                EventConfigurations = await UnitOfWork.EventConfigurations
                .AsNoTracking()
                .Where(x => x.RodeoId == DestinationRodeoId)
                .ToListAsync();
                // An empty result is only logged, and Process then logs again for each event that
                // finds no configuration.
                if (EventConfigurations == null || !EventConfigurations.Any())
                {
                    LoggerService.Instance.Log(LogLevel.Error, "EventConfigurations is null", DestinationRodeoId);
                }
            }
        }

        /// <summary>
        /// Names the downloaders whose data Process reads: rodeo, contractors, event configurations
        /// and rodeo-contractor links.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type> { typeof(RodeoDownloader), typeof(ContractorDownloader), typeof(EventConfigurationDownloader), typeof(RodeoStockContractorDownloader) };
        }

        public override bool AppliesTo(DownloadType type)
        {
            // StockOnly and PartialStock keep existing rows and their local DeliveryType and Name,
            // so DeleteRecords must be cleared before any item is copied.
            if (type == DownloadType.StockOnly || type == DownloadType.PartialStock) { DeleteRecords = false; }
            // Get also applies but leaves DeleteRecords as it is, which is true unless an earlier
            // call on this instance already cleared it.
            return type == DownloadType.StockOnly || type == DownloadType.PartialStock || type == DownloadType.Get;
        }

        protected override int GetPrimaryKey(RodeoStock item)
        {
            return item.ID;
        }

        protected override System.Linq.Expressions.Expression<Func<RodeoStock, bool>> GetDestinationCriteria()
        {
            // Limits destination rows to the destination rodeo.
            return t => t.RodeoId == DestinationRodeoId;
        }

        /// <summary>
        /// DeliveryType and Name are read before the base copy can overwrite them and are put back
        /// when DeleteRecords is false. A partial download therefore keeps a locally edited name
        /// whatever the base copy writes.
        /// </summary>
        protected override RodeoStock Copy(RodeoStockModel source, RodeoStock destination)
        {
            var deliveryType = destination.DeliveryType;
            var name = destination.Name;
            var result = base.Copy(source, destination);
            if (!DeleteRecords)
            {
                destination.DeliveryType = deliveryType;
                destination.Name = name;
            }
            return result;
        }

        protected override IQueryable<RodeoStock> GetDestinationItemsSet()
        {
            // Loads each row's Stock and that Stock's Contractor, which
            // GetDestinationItemExpression reads through s.Stock.Contractor.
            return base.GetDestinationItemsSet()
                .Include(x => x.Stock)
                .Include(x=>x.Stock.Contractor);
        }

        /// <summary>
        /// With restore or replace mode, deletion uses the ids from
        /// GetRestoreItemsToDeleteCriteria. Otherwise it removes rows of the destination rodeo
        /// whose ID is not in DestinationIds.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<RodeoStock, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.ID);
            }
            else
            {
                return c => c.RodeoId == DestinationRodeoId && DestinationIds.All(id => id != c.ID);
            }
        }

        protected override FinalProcessingTypes GetFinalProcessingType()
        {
            return FinalProcessingTypes.SingleInstanceType;
        }

        /// <summary>
        /// Builds the lookup for an existing local Stock row. Market beef matches on ZensavanId, brand
        /// and cattle only, ignoring contractor; a negative ZensavanId with a real identifier (not blank
        /// or "-") also needs that identifier; every other case needs ZensavanId plus the contractor's
        /// ZensavanId.
        /// </summary>
        public static System.Linq.Expressions.Expression<Func<Stock, bool>> ExistingStockCriteria(RodeoStockModel source)
        {
            // Values are copied into locals so the returned expressions capture plain values
            // rather than the source model.
            var zensavanId = source.Stock.ZensavanId;
            var contractorZensavanId = source.Stock.ContractorId;
            var brand = source.Stock.Brand;
            var identifier = source.Stock.StockIdentifier;

            if (source.EventId == ZensavanEventIds.MarketBeef)
            {
                return s => s.ZensavanId == zensavanId && s.Brand == brand && s.AnimalTypeId == AnimalTypeIds.Cattle;
            }
            else if (zensavanId < 0 && !string.IsNullOrWhiteSpace(identifier) && identifier != "-")
            {
                return s => s.ZensavanId == zensavanId && s.StockIdentifier == identifier && s.Contractor != null && s.Contractor.ZensavanId == contractorZensavanId;
            }

            return s => s.ZensavanId == zensavanId && s.Contractor != null && s.Contractor.ZensavanId == contractorZensavanId;
        }

        /// <summary>
        /// An existing rodeo stock row matches in one of three ways, always within the same event:
        /// by a nonzero Stock ZensavanId and contractor; or, when the source has no ZensavanId but a positive
        /// tag number, by brand (trimmed, case-insensitive), contractor, animal type and tag; or,
        /// with no ZensavanId and animal number 0, by brand, contractor and animal type alone.
        /// </summary>
        protected override Func<RodeoStock, bool> GetDestinationItemExpression(RodeoStockModel source)
        {
            // The first branch compares source.StockId, while the other two test
            // source.Stock.ZensavanId. Because && binds tighter than ||, the event check after the
            // parenthesis applies to all three branches.
            return s => (s.Stock.ZensavanId != 0 &&
                        s.Stock.ZensavanId == source.StockId &&
                        s.Stock.Contractor.ZensavanId == source.Stock.ContractorId ||

                        source.Stock.ZensavanId == 0 &&
                        source.TagNumber > 0 &&
                        s.Stock.Brand.Trim().ToUpper() == source.Stock.Brand.Trim().ToUpper() &&
                        s.Stock.Contractor.ZensavanId == source.Stock.ContractorId &&
                        s.Stock.AnimalTypeId == source.Stock.AnimalTypeId &&
                        s.TagNumber == source.TagNumber ||

                        source.Stock.ZensavanId == 0 &&
                        source.Stock.AnimalNumber == 0 &&
                        s.Stock.AnimalTypeId == source.Stock.AnimalTypeId &&
                        s.Stock.Brand.Trim().ToUpper() == source.Stock.Brand.Trim().ToUpper() &&
                        s.Stock.Contractor.ZensavanId == source.Stock.ContractorId) &&
                        s.EventId == source.EventId.ToEventId();
        }

        /// <summary>
        /// Prefers a contractor attached to the rodeo, then any local contractor with the same
        /// ZensavanId. An ZensavanId of 0 only ever matches among the rodeo's contractors, never the full
        /// list.
        /// </summary>
        public static Contractor FindContractor(IEnumerable<Contractor> rodeoContractors,
                                                IEnumerable<Contractor> allContractors,
                                                int contractorZensavanId)
        {
            // A null rodeo list leaves stockContractor null, so a nonzero id is then looked up in
            // the full list. Example: id 42 missing from the rodeo list but present in the full
            // list returns that contractor, while id 0 missing from the rodeo list returns null.
            var stockContractor = rodeoContractors?.FirstOrDefault(c => c.ZensavanId == contractorZensavanId);

            if (stockContractor == null)
            {
                if (contractorZensavanId != 0)
                {
                    return allContractors?.FirstOrDefault(c => c.ZensavanId == contractorZensavanId);
                }
                else
                {
                    stockContractor = null;
                }
            }

            return stockContractor;
        }

        protected override void AddItemToRepository(RodeoStock item)
        {
            // Rows whose event is EventIds.Unknown are not added to the repository.
            if (item.EventId != EventIds.Unknown)
            {
                UnitOfWork.RodeoStock.Add(item);
            }
        }

        protected override async Task<DownloaderResult> Process(RodeoStockModel source, RodeoStock destination)
        {
            // The base processing runs first, and the caches are filled next, because
            // DestinationRodeoId and the lists feed every lookup below.
            var retval = await base.Process(source, destination);

            await EnsureDataRetreivedAsync();

            if (DestinationRodeoId.HasValue) {
                destination.RodeoId = DestinationRodeoId.Value;
            }

            // For a judges' draw item, the source's Stock is replaced by a copy of the first Stock
            // row with the fixed brand value, so all matching below works on that row.
            if (source.JudgesDraw)
            {
                var judgesDrawStock = await UnitOfWork.Stock
                    .AsNoTracking()
                    .Where(x => x.Brand == "XXXX")
                    .FirstOrDefaultAsync();
                var judgesDrawModel = judgesDrawStock.Copy<Stock, StockModel>(true);
                source.Stock = judgesDrawModel;
            }

            var sourceStock = source.Stock;

            // A new Stock is built from the source up front, but it is only added when no existing
            // row matches.
            var stock = new Stock();
            sourceStock.Copy(stock, true);
            stock.StockIdentifier = sourceStock.StockIdentifier;
            // Checked against the rodeo's contractors only; it decides below whether
            // contractor-event links are created.
            var rodeoUsesContractors = StockContractors.Any(c => c.ZensavanId == source.Stock.ContractorId);
            var contractor = FindContractor(StockContractors,
                                            AllContractors,
                                            source.Stock.ContractorId);

            // Without a contractor, the item is logged, ReturnValue is set to -99 and the method
            // returns before any stock is matched or saved here.
            if (contractor == null)
            {
                LoggerService.Instance.Log(LogLevel.Warn,
                    $"StockDownloader: stock {source.Stock.StockIdentifier} (ZensavanId {source.Stock.ZensavanId}, brand {source.Stock.Brand}) has " +
                    $"contractor {source.Stock.ContractorId}, which is not on this computer. The stock is skipped.",
                    source, DestinationRodeoId);
                retval.ReturnValue = -99;
                return retval;
            }

            Stock existingStock = null;

            // The lookup queries the tracked Stock set, unlike the no-tracking cache, so the edits
            // made below are saved. An empty cache skips the lookup and always leads to a new
            // Stock row.
            if (Stock != null && Stock.Any())
            {
                existingStock = UnitOfWork.Stock.FirstOrDefault(ExistingStockCriteria(source));
            }

            if (existingStock != null)
            {
                // The matched row is updated in place and reactivated. The destination points to
                // it by StockId and takes the alias when one is given, else the name.
                existingStock.StockIdentifier = source.Stock.StockIdentifier;
                source.StockId = existingStock.StockId;
                destination.StockId = source.StockId;
                destination.Name = string.IsNullOrEmpty(source.Alias) ? source.Name : source.Alias;
                existingStock.ContractorId = contractor.ContractorId;
                existingStock.EventId = source.EventId.ToEventId();
                existingStock.Name = source.Name;
                existingStock.Active = true;
            }
            else
            {
                // The new row goes into both the repository and the cache, so the cache stays
                // non-empty for later items, and it is attached to the destination through its
                // navigation property.
                stock.ContractorId = contractor.ContractorId;
                stock.EventId = source.EventId.ToEventId();
                stock.Active = true;

                UnitOfWork.Stock.Add(stock);
                Stock.Add(stock);

                destination.Stock = stock;
                destination.Name = string.IsNullOrEmpty(source.Alias) ? source.Name : source.Alias;
                UnitOfWork.Configuration.AutoDetectChangesEnabled = true;
            }

            // Only in replace mode does the source DeliveryType reach the destination; otherwise
            // the value that Copy kept stays.
            if (DeleteRecords)
            {
                destination.DeliveryType = source.DeliveryType;
                destination.Name = string.IsNullOrEmpty(source.Alias) ? source.Name : source.Alias;

            }
            // For each event mapped from the animal type, a link between the rodeo's contractor
            // and the event configuration is added when missing, but only when the contractor
            // belongs to the rodeo.
            foreach (var eventId in sourceStock.AnimalTypeId.GetEventIdFromAnimalType())
            {
                if (rodeoUsesContractors)
                {
                    // The existing-link check queries the database, while the rodeo-contractor and
                    // event-configuration lookups below read the caches.
                    var rodeoStockContractorEventConfigurationExisting = UnitOfWork.RodeoStockContractorEventConfiguration
                                                                                   .FirstOrDefault(c => c.RodeoStockContractor.ContractorId == contractor.ContractorId &&
                                                                                                   c.RodeoStockContractor.RodeoId == destination.RodeoId &&
                                                                                                   c.EventConfiguration.EventId == eventId &&
                                                                                                   c.EventConfiguration.RodeoId == destination.RodeoId);

                    if (rodeoStockContractorEventConfigurationExisting == null)
                    {
                        var rodeoStockContractor = RodeoStockContractors.FirstOrDefault(r => r.ContractorId == contractor.ContractorId &&
                                                                                         r.RodeoId == destination.RodeoId);

                        var eventConfiguration = EventConfigurations.FirstOrDefault(r => r.EventId == eventId &&
                                                                                    r.RodeoId == destination.RodeoId);

                        if (eventConfiguration != null)
                        {
                            // If no cached rodeo-contractor link matches, RodeoStockContractorId
                            // is left as 0.
                            var rodeoStockContractorEventConfiguration =
                            new RodeoStockContractorEventConfiguration
                            {
                                RodeoStockContractorId =
                                    rodeoStockContractor?.RodeoStockContractorId ?? 0,
                                EventConfigurationId =
                                    eventConfiguration?.EventConfigurationId ?? 0
                            };

                            UnitOfWork.RodeoStockContractorEventConfiguration.Add(rodeoStockContractorEventConfiguration);
                        }
                        else
                        {
                            LoggerService.Instance.Log(LogLevel.Error, $"Event configuration null in stock downloader for eventId: {eventId} and rodeoId: {destination.RodeoId}", destination.RodeoId);
                        }
                    }
                }
            }

            // Save errors are stored in retval and logged instead of thrown, and change detection
            // is switched back on.
            try
            {
                await UnitOfWork.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = "StockDownloader: " + ex.GetInnermostException();
                LoggerService.Instance.Log(LogLevel.Warn, ex.GetInnermostException(),
                    "Error in StockDownloader", source, DestinationRodeoId);
                if (!UnitOfWork.Configuration.AutoDetectChangesEnabled)
                {
                    UnitOfWork.Configuration.AutoDetectChangesEnabled = true;
                }
            }

            return retval;
        }

        /// <summary>
        /// Once true, the flag stays true; otherwise it becomes true when any source item has a
        /// positive tag number. Example: false with tags 0 and 7 gives true, and false with null
        /// items gives false.
        /// </summary>
        public static bool UsesTagNumbers(bool current, IEnumerable<RodeoStockModel> sourceItems)
        {
            if (!current)
            {
                return sourceItems?.Any(x => x.TagNumber > 0) == true;
            }

            return current;
        }

        protected override async Task FinalProcessing(IList<RodeoStock> destinationItems)
        {
            // Restores skip both the deactivation and the tag-number update.
            if (IsRestore)
            {
                return;
            }

            var uow = UnitOfWork;
            var stockIds = SourceItems.Where(x => x.Stock != null).Select(x => x.Stock.ZensavanId).ToList();
            // Only contractors with a positive id are counted, so stock of contractors absent from
            // the source is never deactivated here.
            var contractorZensavanIds = SourceItems.Where(x => x.Stock != null && x.Stock.ContractorId > 0).Select(x => x.Stock.ContractorId).Distinct().ToList();

            // The list compares Stock ZensavanId with the nested Stock ZensavanId from the source items.
            var unusedStock = await uow.Stock.Where(s => !stockIds.Contains(s.ZensavanId) && s.Contractor != null && contractorZensavanIds.Contains(s.Contractor.ZensavanId)).ToListAsync();

            // Example: source stock ids 5 and 6 under contractor 3 mark every other Stock of
            // contractor 3 inactive, while contractor 4's stock is untouched when no source item
            // names contractor 4.
            if (unusedStock.Any())
            {
                foreach (var stock in unusedStock) { stock.Active = false; }
                await uow.SaveChangesAsync();
            }

            var rodeo = await uow.Rodeos.FirstOrDefaultAsync(x => x.RodeoId == DestinationRodeoId);
            if (rodeo != null)
            {
                // The current flag is passed in so that a rodeo already using tag numbers keeps
                // it.
                rodeo.UseTagNumber = UsesTagNumbers(rodeo.UseTagNumber, SourceItems);
            }
        }
    }
}
