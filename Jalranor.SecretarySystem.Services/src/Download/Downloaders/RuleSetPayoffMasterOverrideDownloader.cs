/*
 * Maps downloaded RuleSetPayoffMasterOverrideModel records onto local RuleSetPayoffMasterOverride
 * rows of the destination rodeo, and runs only for incremental downloads. The RodeoTypeDownloader
 * dependency steers three things: which destination rows are queried, which are picked for
 * deletion, and whether rows match on a natural key or on ZensavanId. Process runs the base
 * processing first. It then loads the destination rodeo, with its rodeo type, and the full rodeo
 * type list once per instance, caching both in properties. From these it stamps the rodeo id and a
 * rule set onto each row, and reports failure when no rule set can be found.
 */
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Contracts;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetPayoffMasterOverrideDownloader : DownloaderBase<RuleSetPayoffMasterOverrideModel, RuleSetPayoffMasterOverride>
    {
        public RuleSetPayoffMasterOverrideDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) :
            base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // The fallback delete criterion in GetItemsToDeleteCriteria returns this flag as its
            // predicate, so it matches every row while the flag is true.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetPayoffMasterOverride;
        protected override RestoreAction RestoreAction => RestoreAction.RuleSetPayoffMasterOverride;

        /// <summary>
        /// GetDependentDownloader&lt;RodeoTypeDownloader&gt; is used by the criteria and matching
        /// methods below, and each of those calls copes with it returning null.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(RodeoTypeDownloader),
                typeof(EventDownloader)
            };
        }

        protected override int GetPrimaryKey(RuleSetPayoffMasterOverride item)
        {
            return item.RuleSetPayoffMasterId;
        }

        /// <summary>
        /// Loads the RodeoType navigation with each row, because the in-memory matcher from
        /// GetDestinationItemExpression reads d.RodeoType.RodeoTypeId.
        /// </summary>
        protected override IQueryable<RuleSetPayoffMasterOverride> GetDestinationItemsSet()
        {
            return base
                .GetDestinationItemsSet()
                .Include(x => x.RodeoType);
        }
        
        /// <summary>
        /// When the rodeo type downloader added or updated ids {3, 5}, a row of the destination
        /// rodeo with rodeo type 5 is selected and one with type 4 is not. With no ids, every row
        /// of the destination rodeo is selected.
        /// </summary>
        protected override Expression<Func<RuleSetPayoffMasterOverride, bool>> GetDestinationCriteria()
        {
            var rodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            if (rodeoTypeIds != null && rodeoTypeIds.Any())
            {
                return d =>
                    rodeoTypeIds.Contains((int)d.RodeoType.RodeoTypeId) &&
                    d.RodeoId == DestinationRodeoId;
            }
            return d => d.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<RuleSetPayoffMasterOverride, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            var rodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            // During a restore, or when rodeo types changed, deletion is limited to the ids from
            // GetRestoreItemsToDeleteCriteria. Otherwise the predicate is the DeleteRecords
            // constant.
            if (isRestore || (rodeoTypeIds != null && rodeoTypeIds.Any()))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RuleSetPayoffMasterId);
            }
            
            return c => DeleteRecords;
        }

        protected override Func<RuleSetPayoffMasterOverride, bool> GetDestinationItemExpression(RuleSetPayoffMasterOverrideModel source)
        {
            // A rule set found among the downloaded rule sets lets rows match on their natural
            // key; without one, matching falls back to ZensavanId.
            var roleType = GetDependentDownloader<RodeoTypeDownloader>()?.FindRuleSetInSourceItems(source.RodeoTypeId);
            if (roleType != null)
            {
                // Compares against the id of the rule set found in the downloaded items, together
                // with event, payoff type, Finals and GoCount.
                return d =>
                    d.RodeoType.RodeoTypeId == roleType.RodeoTypeId &&
                    d.EventId == source.EventId &&
                    d.RodeoPayoffType == source.RodeoPayoffType &&
                    d.Finals == source.Finals &&
                    d.GoCount == source.GoCount;
            }
            return d => d.ZensavanId == source.ZensavanId;
        }

        /// <summary>
        /// Public so it can be preset; EnsureReferenceDataLoadedAsync reloads it only when it is
        /// null or empty.
        /// </summary>
        public List<RodeoType> RuleSets { get; set; }
        private Rodeo RodeoRecord { get; set; }
        private RodeoType RodeoRuleSet { get; set; }

        /// <summary>
        /// Failures, including those from loading reference data, are recorded on the result rather
        /// than thrown. When DestinationRodeoId has no value, destination.RodeoId is left as it is.
        /// </summary>
        protected override async Task<DownloaderResult> Process(RuleSetPayoffMasterOverrideModel source, RuleSetPayoffMasterOverride destination)
        {
            var retval = await base.Process(source, destination);
            var rodeoId = DestinationRodeoId;

            try
            {
                await EnsureReferenceDataLoadedAsync();

                if (rodeoId.HasValue)
                {
                    destination.RodeoId = rodeoId.Value;
                }

                // The rodeo's own rule set wins. If it is null, the RopeagainstTimeSingle entry
                // from RuleSets is used, and with neither the row gets Unknown.
                var ruleSet = RodeoRuleSet ?? RuleSets?.FirstOrDefault(x => x.RodeoTypeId == RodeoTypeIds.RopeagainstTimeSingle);
                destination.RodeoTypeId = ruleSet != null
                    ? ruleSet.RodeoTypeId
                    : RodeoTypeIds.Unknown;

                // The Unknown value stays assigned to the row; only the result is marked failed.
                if (destination.RodeoTypeId is RodeoTypeIds.Unknown)
                {
                    retval.Success = false;
                    retval.ErrorMessage = $"{nameof(RuleSetPayoffMasterOverrideDownloader)}: RodeoType is null";
                }
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = $"{nameof(RuleSetPayoffMasterOverrideDownloader)}: {ex.Message}";
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Incremental;
        }

        /// <summary>
        /// Each cache is filled only while it is empty, so repeated Process calls query the
        /// database once. A rodeo lookup that finds nothing leaves RodeoRecord null, so the next
        /// call queries again.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            if (RodeoRecord is null || RodeoRecord.RodeoId is 0)
            {
                var rodeoQueryable = UnitOfWork.Rodeos.Include(x => x.RodeoType);

                RodeoRecord = await rodeoQueryable
                    .AsNoTracking()
                    .FirstOrDefaultAsync(c => c.RodeoId == DestinationRodeoId);
            }

            if (RuleSets is null || !RuleSets.Any())
            {
                RuleSets = await UnitOfWork.RodeoTypes.AsNoTracking().ToListAsync();
            }

            if (RodeoRuleSet is null)
            {
                RodeoRuleSet = RodeoRecord.RodeoType;
            }
        }
    }
}
