/*
 * Downloads the links between stock contractors and event configurations for the destination
 * rodeo, turning each source item's central ids into local foreign keys. Destination rows are
 * loaded with both parent navigations and matched by rodeo and by each parent's ZensavanId.
 * Process then resolves the local EventConfiguration and RodeoStockContractor ids from two cached
 * lists, which EnsureReferenceDataLoadedAsync fills on first use. The constructor sets
 * DeleteRecords, so deletion is driven by the id list from GetRestoreItemsToDeleteCriteria.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RodeoStockContractorEventDownloader : DownloaderBase<RodeoStockContractorEventConfigurationModel, 
        RodeoStockContractorEventConfiguration>
    {
        public RodeoStockContractorEventDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With DeleteRecords true, GetItemsToDeleteCriteria takes the id-list branch whether
            // or not this is a restore.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RodeoStockContractorEventDataDownload;

        protected override RestoreAction RestoreAction => RestoreAction.RodeoStockContractorEventConfiguration;

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>
            {
                typeof(RodeoDownloader),
                typeof(EventConfigurationDownloader),
                typeof(RodeoStockContractorDownloader)
            };
        }

        protected override int GetPrimaryKey(RodeoStockContractorEventConfiguration item)
        {
            return item.RodeoStockContractorEventConfigurationId;
        }

        /// <summary>
        /// Both includes are needed because the in-memory predicate from
        /// GetDestinationItemExpression reads RodeoStockContractor and EventConfiguration on each
        /// row.
        /// </summary>
        protected override IQueryable<RodeoStockContractorEventConfiguration> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet()
                .Include(x => x.RodeoStockContractor)
                .Include(x => x.EventConfiguration);
        }

        protected override System.Func<RodeoStockContractorEventConfiguration, bool> GetDestinationItemExpression(
            RodeoStockContractorEventConfigurationModel source)
        {
            // A local row matches only when its rodeo is the destination rodeo and both parents
            // carry the source's central ids in ZensavanId; relies on both navigations being loaded by
            // the includes above.
            return d => d.RodeoStockContractor.RodeoId == DestinationRodeoId
                        && d.EventConfiguration.ZensavanId == source.EventConfigurationId
                        && d.RodeoStockContractor.ZensavanId == source.RodeoStockContractorId;
        }

        /// <summary>
        /// Filters through the stock contractor navigation, so only links whose contractor belongs
        /// to the destination rodeo are loaded.
        /// </summary>
        protected override System.Linq.Expressions.Expression<System.Func<RodeoStockContractorEventConfiguration, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoStockContractor.RodeoId == DestinationRodeoId;
        }

        protected override System.Linq.Expressions.Expression<System.Func<RodeoStockContractorEventConfiguration, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                // The id list is captured in the closure and becomes an IN filter on the primary
                // key.
                return c => ids.Contains(c.RodeoStockContractorEventConfigurationId);
            }
            // Reached only when neither isRestore nor DeleteRecords is true, so this predicate
            // matches no rows.
            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(RodeoStockContractorEventConfigurationModel source,
            RodeoStockContractorEventConfiguration destination)
        {
            // The base step runs first, and its result is then marked failed if either parent
            // cannot be resolved.
            var retval = await base.Process(source, destination);

            try
            {
                // Load reference data if not already loaded
                await EnsureReferenceDataLoadedAsync();

                // Event Configuration
                var eventConfiguration = EventConfigurations.FirstOrDefault(x => x.RodeoId == DestinationRodeoId
                                                                                  && x.ZensavanId == source
                                                                                      .EventConfigurationId);

                // When the configuration is missing, the result is marked failed but the stock
                // contractor lookup still runs.
                if (eventConfiguration != null)
                    destination.EventConfigurationId = eventConfiguration.EventConfigurationId;
                else
                {
                    retval.Success = false;
                    retval.ErrorMessage =
                        "RodeoStockContractorEventDownloader: Event Configuration is null";
                }

                // Stock Contractor
                var stockContractor = RodeoStockContractors?.FirstOrDefault(x =>
                    x.RodeoId == DestinationRodeoId && x.ZensavanId == source.RodeoStockContractorId);

                // After EnsureReferenceDataLoadedAsync the list is non-null, so a miss here means
                // no local contractor carries this ZensavanId in the destination rodeo.
                if (stockContractor != null)
                    destination.RodeoStockContractorId = stockContractor.RodeoStockContractorId;
                else
                {
                    // If both lookups fail, this message overwrites the event configuration
                    // message, so only the last failure is reported.
                    retval.Success = false;
                    retval.ErrorMessage =
                        "RodeoStockContractorEventDownloader: Rodeo Stock Contractor is null";
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from loading or lookup become a failed result instead of propagating,
                // and any foreign key already assigned stays on the destination.
                retval.Success = false;
                retval.ErrorMessage = $"RodeoStockContractorEventDownloader: {ex.Message}";
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type) => type == DownloadType.AssocDesignation;

        /// <summary>
        /// Shared by every Process call on this instance, so the database is queried once per
        /// download rather than once per item. An empty list counts as not loaded and is queried
        /// again on the next call.
        /// </summary>
        public List<RodeoStockContractor> RodeoStockContractors { get; set; }

        public List<EventConfiguration> EventConfigurations { get; set; }

        /// <summary>
        /// Loads each reference list only when it is null or empty, and the untracked rows supply
        /// only their ids to the destination.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Load Stock Contractors
            if (RodeoStockContractors == null || !RodeoStockContractors.Any())
            {
                // Zero ids are dropped, and the query is limited to contractors named by the
                // source. For example, sources with contractor ids 5, 0 and 7 load only rows whose
                // ZensavanId is 5 or 7.
                var ids = SourceItems.Where(e => e.RodeoStockContractorId != 0).Select(e => e.RodeoStockContractorId);

                var list = await UnitOfWork.RodeoStockContractors.AsNoTracking().Where(x => 
                        x.RodeoId == DestinationRodeoId
                        && ids.Contains(x.ZensavanId))
                    .ToListAsync();

                RodeoStockContractors = list;
            }

            // Load Event Configurations
            if (EventConfigurations == null || !EventConfigurations.Any())
            {
                // Unlike the contractors, every event configuration of the destination rodeo is
                // loaded, with no filter on source ids.
                var list = await UnitOfWork.EventConfigurations.AsNoTracking().Where(x => x.RodeoId == DestinationRodeoId)
                    .ToListAsync();

                EventConfigurations = list;
            }
        }
    }
}
