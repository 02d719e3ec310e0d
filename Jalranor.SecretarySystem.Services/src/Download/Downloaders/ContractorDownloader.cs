/*
 * Downloads stock contractors and keeps each contractor's link to the destination rodeo up to
 * date. Contractor rows are never deleted; only the per-rodeo link rows are added, updated or
 * queued for removal. GetDestinationItemsSet loads the destination rodeo's links into
 * RodeoStockContractors, and Process reads that list for each source record. Process copies the
 * contractor fields and then creates or updates the link when the server sends a rodeo assignment.
 * When there is no assignment, it queues the link's id instead. FinalProcessing then has the event
 * configuration service ensure the rodeo's contractors, deletes the queued links with their event
 * configurations, and hands off to the base class.
 */
using Jalranor.Common.Data;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;    // ILogWebApiClient
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;    // .Include<>(...), .ToListAsync()
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Handles downloading contractor records from the server to local SQLite DB.
    /// </summary>
    public class ContractorDownloader : DownloaderBase<StockContractorModel, Contractor>
    {
        #region Properties

        private List<int> _contractorIdsInRodeo;
        /// <summary>
        /// This list collects the link ids that Process marks for removal. FinalProcessing deletes
        /// them in one batch.
        /// </summary>
        private List<int> _rodeoStockContractorIdsToRemove = new List<int>();

        private IRodeoStockContractorEventConfigurationService RodeoStockContractorEventConfigurationService { get; }

        private List<int> ContractorIdsInRodeo
        {
            get
            {
                if (_contractorIdsInRodeo == null)
                {
                    if (DestinationRodeoId > 0)
                    {
                        _contractorIdsInRodeo = UnitOfWork.RodeoStockContractors
                            .Where(c => c.RodeoId == DestinationRodeoId.Value)
                            .Select(c => c.ContractorId)
                            .ToList();
                    }
                    else
                    {
                        _contractorIdsInRodeo = new List<int>();
                    }
                }

                return _contractorIdsInRodeo;
            }
        }

        protected override DownloadAction DownloadAction => DownloadAction.Contractor;
        protected override RestoreAction RestoreAction => RestoreAction.Contractor;

        #endregion

        #region Construction

        public ContractorDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            IRodeoStockContractorEventConfigurationService rodeoStockContractorEventConfigurationService,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            RodeoStockContractorEventConfigurationService = rodeoStockContractorEventConfigurationService;
            // Setting DeleteRecords has no effect on contractor rows, because
            // GetItemsToDeleteCriteria always returns a false predicate.
            DeleteRecords = false;  // Records managed in RodeoStockContractor table, not here.
        }

        #endregion

        protected override int GetPrimaryKey(Contractor item)
        {
            return item.ContractorId;
        }

        protected override IQueryable<Contractor> GetDestinationItemsSet()
        {
            // Loading the destination rodeo's links here fills the list that Process searches for
            // each source record. DestinationRodeoId must have a value, otherwise .Value throws.
            RodeoStockContractors = UnitOfWork.RodeoStockContractors
                .Where(c => c.RodeoId == DestinationRodeoId.Value)
                .ToList();

            return base.GetDestinationItemsSet();
        }

        public List<RodeoStockContractor> RodeoStockContractors { get; set; }

        /// <summary>
        /// This satisfies the pre-processing call and doesn't cause problems by clearing out all data.
        /// </summary>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<Contractor, bool>> GetDestinationCriteria()
        {
            // With this predicate, every local contractor is a candidate for matching, whichever
            // rodeo it belongs to.
            return c => true;
        }

        protected override Func<Contractor, bool> GetDestinationItemExpression(StockContractorModel source)
        {
            // Matching order: with no legacy number and no positive ERP id, fall back to initials
            // alone; with only an ERP id, match on member number; with a legacy number, both it
            // and the initials must match. A null LegacyNumber is treated the same as 0.
            if (source.LegacyNumber.GetValueOrDefault() == 0 && (source.ErpId == null || source.ErpId <= 0))
            {
                // For example, LegacyNumber null with ErpId 0 or -5 lands here, and the match is
                // on trimmed initials only.
                return d => (StringUtil.SafeTrim(d.Initials) == StringUtil.SafeTrim(source.Abbreviation));
            }
            else if (source.LegacyNumber.GetValueOrDefault() == 0)
            {
                if (source.ErpId.HasValue)
                {
                    if (source.ErpId > 0)
                    { 
                        // For example, LegacyNumber 0 with ErpId 1234 matches the contractor whose
                        // MemberNumber is 1234.
                        return d => d.MemberNumber == source.ErpId;
                    }
                }

                return d => (StringUtil.SafeTrim(d.Initials) == StringUtil.SafeTrim(source.Abbreviation));
            }
            else
            {
                // For example, LegacyNumber 77 with abbreviation " AB " matches only a row with
                // LegacyContractorId 77 and initials "AB".
                return d =>
                    d.LegacyContractorId == source.LegacyNumber &&
                    StringUtil.SafeTrim(d.Initials) == StringUtil.SafeTrim(source.Abbreviation);
            }
        }

        protected override System.Linq.Expressions.Expression<Func<Contractor, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            return c => false;   // We never delete contractor records, because they are needed for lookup and historical purposes.
        }

        public override List<Type> GetDependencies()
        {
            List<Type> rd = new List<Type>();
            rd.Add(typeof(RodeoDownloader));
            // The event configuration downloader is listed because FinalProcessing relies on the
            // event configuration service for the destination rodeo.
            rd.Add(typeof(EventConfigurationDownloader));

            return rd;
        }

        protected override async Task<DownloaderResult> Process(StockContractorModel source, Contractor destination)
        {
            // This override does not call base.Process, so every field copy and the result are
            // handled here.
            var result = new DownloaderResult
            {
                Success = true
            };

            // City and State are always overwritten, even with null, while the fields below change
            // only when the source has a value.
            destination.City = source.City;
            destination.StateId = source.State;

            try
            {
                // A null LegacyNumber or ErpId keeps the local value, so a partial source record
                // does not clear stored ids.
                if (source.LegacyNumber.HasValue)
                {
                    if (source.LegacyNumber != destination.LegacyContractorId)
                    {
                        destination.LegacyContractorId = source.LegacyNumber.GetValueOrDefault();
                    }
                }

                if (StringUtil.SafeTrim(source.Abbreviation) != StringUtil.SafeTrim(destination.Initials))
                {
                    destination.Initials = StringUtil.SafeTrim(source.Abbreviation);
                }

                if (source.ErpId.HasValue)
                {
                    if (source.ErpId != destination.MemberNumber)
                    {
                        destination.MemberNumber = source.ErpId.Value;
                    }
                }
                
                // An empty or null name never replaces an existing one.
                if (!string.IsNullOrEmpty(source.Name) && source.Name != destination.Name)
                {
                    destination.Name = source.Name;
                }

                // The existing link is found by the destination rodeo and the contractor's server
                // id. A null Contractor navigation on a link means that link cannot match.
                var rodeoStockContractor = RodeoStockContractors
                    .FirstOrDefault(c => c.RodeoId == DestinationRodeoId.GetValueOrDefault()
                        && c.Contractor?.ZensavanId == source.ZensavanId);

                // A link is created or updated only when the server sends a rodeo assignment with
                // a positive RodeoId. The link is always stored against the destination rodeo, not
                // the id the server sent.
                if (source.RodeoContractor != null && source.RodeoContractor.RodeoId > 0)
                {
                    if (rodeoStockContractor == null)
                    {
                        rodeoStockContractor = new RodeoStockContractor
                        {
                            ZensavanId = source.RodeoContractor?.ZensavanId ?? 0
                        };

                        UnitOfWork.RodeoStockContractors.Add(rodeoStockContractor);
                    }

                    rodeoStockContractor.ContractorId = destination.ContractorId;
                    // Setting the navigation as well as the id lets Entity Framework fill in the
                    // key on save when the contractor is new and its ContractorId is still 0.
                    rodeoStockContractor.Contractor = destination;
                    rodeoStockContractor.RodeoId = DestinationRodeoId.GetValueOrDefault();
                    rodeoStockContractor.ContractorTypeId = source.RodeoContractor?.ContractorTypeId ?? 0;
                    rodeoStockContractor.Name = StringUtil.SafeTrim(source.Name);
                    rodeoStockContractor.Initials = StringUtil.SafeTrim(source.Abbreviation);

                    // Saving here persists each link as its record is processed, so a new link
                    // already has its own id before the next record is handled.
                    await UnitOfWork.SaveChangesAsync();
                }
                else
                {
                    // A link is queued for removal only if it exists and has a server id; the
                    // actual delete waits until FinalProcessing.
                    if (RemoveFromRodeo(rodeoStockContractor))
                    {
                        if (_rodeoStockContractorIdsToRemove == null)
                        {
                            _rodeoStockContractorIdsToRemove = new List<int>();
                        }

                        _rodeoStockContractorIdsToRemove.Add(rodeoStockContractor.RodeoStockContractorId);
                        await UnitOfWork.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorMessage = $"ContractorDownloader: {ex.Message}";
            }

            return result;
        }

        public static bool RemoveFromRodeo(RodeoStockContractor rsc)
        {
            // Links with ZensavanId 0 were never assigned by the server, so they are kept even when the
            // server sends no rodeo assignment.
            return rsc != null && rsc.ZensavanId != 0;
        }

        protected override async Task FinalProcessing(IList<Contractor> destinationItems)
        {
            // After stock contractors processed, need to assign to downloaded destination Rodeo
            ((RodeoStockContractorEventConfigurationService)RodeoStockContractorEventConfigurationService).UnitOfWork = UnitOfWork;

            await RodeoStockContractorEventConfigurationService.EnsureContractorsForRodeoAsync(DestinationRodeoId);

            // When no links were queued, the delete step and its save are skipped entirely.
            if (_rodeoStockContractorIdsToRemove?.Any() == true)
            {
                // The event configurations that point at the queued links are collected first, and
                // only those in the destination rodeo.
                List<RodeoStockContractorEventConfiguration> removeRSCEventConfigs = await UnitOfWork.RodeoStockContractorEventConfiguration
                    .Include(x => x.RodeoStockContractor)
                    .Where(x => x.RodeoStockContractor.RodeoId == DestinationRodeoId
                        && _rodeoStockContractorIdsToRemove.Contains(x.RodeoStockContractorId))
                    .ToListAsync();

                List<RodeoStockContractor> removeRSC = await UnitOfWork.RodeoStockContractors
                    .Where(x => x.RodeoId == DestinationRodeoId
                        && _rodeoStockContractorIdsToRemove.Contains(x.RodeoStockContractorId))
                    .ToListAsync();

                if (removeRSCEventConfigs?.Any() == true)
                {
                    // Configurations are removed before the links they reference, and both
                    // removals go to the database in the single save below.
                    UnitOfWork.RodeoStockContractorEventConfiguration
                        .RemoveRange(removeRSCEventConfigs);
                }

                if (removeRSC?.Any() == true)
                {
                    UnitOfWork.RodeoStockContractors
                        .RemoveRange(removeRSC);
                }

                await UnitOfWork.SaveChangesAsync();
            }

            await base.FinalProcessing(destinationItems);
        }

        public override bool AppliesTo(DownloadType type)
        {
            // This downloader runs for a full download and for the stock contractor download.
            return type == DownloadType.Full || type == DownloadType.StockContractor;
        }
    }
}
