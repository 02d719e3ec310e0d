/*
 * Downloads rule-set payoff-place overrides for the destination rodeo on top of the shared
 * downloader base. Local rows are limited to that rodeo and, when the rodeo-type downloader
 * reports added or updated ids, to those rodeo types as well. Each source item is matched to a
 * local row either by its rule content under the same rodeo type or by ZensavanId. Process runs
 * the base step first, then loads the rodeo and the rodeo type list into properties so later items
 * reuse them, and stamps each row with the rodeo and a resolved rodeo type. It runs only for plain
 * downloads.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetPayoffPlacesOverrideDownloader : DownloaderBase<RuleSetPayoffPlacesOverrideModel, RuleSetPayoffPlacesOverride>
    {
        /// <summary>
        /// Public, so a caller can preset the list; EnsureReferenceDataLoadedAsync queries the
        /// store only while it is null or empty.
        /// </summary>
        public List<RodeoType> RodeoTypes { get; set; }

        /// <summary>
        /// Filled by EnsureReferenceDataLoadedAsync and reloaded only while null or holding RodeoId
        /// 0.
        /// </summary>
        private Rodeo RodeoRecord { get; set; }
        /// <summary>
        /// Taken from RodeoRecord's navigation once and kept while non-null, so the first resolved
        /// type serves every later item.
        /// </summary>
        private RodeoType RodeoRodeoType { get; set; }

        public RuleSetPayoffPlacesOverrideDownloader(ISecretarySystemUnitOfWork unitOfWork,
                                                           IDownloadApiClient downloadApiClient,
                                                           ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With this set, the fallback branch of GetItemsToDeleteCriteria yields a predicate
            // that matches every row it is applied to.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetPayoffPlacesOverride;
        protected override RestoreAction RestoreAction => RestoreAction.RuleSetPayoffPlacesOverride;

        public override List<Type> GetDependencies()
        {
            // The criteria and matching below read RodeoTypeDownloader's results through
            // GetDependentDownloader.
            return new List<Type>() { typeof(RodeoDownloader), typeof(RodeoTypeDownloader), typeof(EventDownloader) };
        }

        protected override int GetPrimaryKey(RuleSetPayoffPlacesOverride item)
        {
            return item.RuleSetPayoffPlacesId;
        }

        /// <summary>
        /// RodeoType is included because GetDestinationItemExpression returns a Func that reads
        /// d.RodeoType.RodeoTypeId on loaded rows, so the navigation has to come back with them.
        /// </summary>
        protected override IQueryable<RuleSetPayoffPlacesOverride> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet()
                .Include(x => x.RodeoType);
        }

        protected override Expression<Func<RuleSetPayoffPlacesOverride, bool>> GetDestinationCriteria()
        {
            // The ids are captured in the lambda; for example, ids {3, 5} keep only rows of type 3
            // or 5 in the destination rodeo, while a null or empty result leaves only the rodeo
            // filter.
            var rodeoTypeIds =  this.GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            if (rodeoTypeIds != null && rodeoTypeIds.Any())
            {
                return c => rodeoTypeIds.Contains((int)c.RodeoTypeId) &&
                    c.RodeoId == DestinationRodeoId;
            }
            else
            {
                return c => c.RodeoId == DestinationRodeoId;
            }
        }

        protected override Func<RuleSetPayoffPlacesOverride, bool> GetDestinationItemExpression(RuleSetPayoffPlacesOverrideModel source)
        {
            // Matches by rule content when the source rodeo type is known among downloaded types,
            // because local ids can differ from the service; otherwise matches by ZensavanId.
            var rodeoType = this.GetDependentDownloader<RodeoTypeDownloader>()?.FindRuleSetInSourceItems(source.RodeoTypeId);

            if (rodeoType != null)
            {
                return d => d.RodeoType.RodeoTypeId == rodeoType.RodeoTypeId &&
                    d.EventId == source.EventId &&
                    d.RodeoPayoffType == source.RodeoPayoffType &&
                    d.LowerGo == source.LowerGo &&
                    d.UpperGo == source.UpperGo &&
                    d.LowerMoney == source.LowerMoney &&
                    d.UpperMoney == source.UpperMoney &&
                    d.HasFinals == source.HasFinals;
            }
            else
            {
                return d => d.ZensavanId == source.ZensavanId;
            }
        }

        /// <summary>
        /// Runs the same rodeo-type lookup as GetDestinationCriteria.
        /// </summary>
        protected override Expression<Func<RuleSetPayoffPlacesOverride, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            var rodeoTypeIds = this.GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            // A restore, or changed rodeo types, narrows deletion to ids from
            // GetRestoreItemsToDeleteCriteria; otherwise the predicate is the DeleteRecords flag
            // for every row.
            if (isRestore || (rodeoTypeIds != null && rodeoTypeIds.Any()))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RuleSetPayoffPlacesId);
            }
            else
            {
                return c => DeleteRecords;
            }
        }

        protected override async Task<DownloaderResult> Process(RuleSetPayoffPlacesOverrideModel source, RuleSetPayoffPlacesOverride destination)
        {
            // The base step runs first, so the assignments below override whatever it mapped, and
            // its result object is the one returned.
            var retval = await base.Process(source, destination);

            var destinationRodeoId = DestinationRodeoId;

            try
            {
                await EnsureReferenceDataLoadedAsync();
                // When DestinationRodeoId is null, RodeoId keeps the value it had after the base
                // step.
                if (destinationRodeoId.HasValue)
                {
                    destination.RodeoId = destinationRodeoId.Value;
                }
                // Falls back from the rodeo's own type to the Standard entry in RodeoTypes, then to
                // Unknown when neither exists.
                destination.RodeoTypeId = RodeoRodeoType?.RodeoTypeId ??
                    RodeoTypes?.FirstOrDefault(x => x.RodeoTypeId == RodeoTypeIds.Standard)?.RodeoTypeId ?? RodeoTypeIds.Unknown;

                // An Unknown type fails the item and returns early, so the row is not stamped as
                // valid.
                if (destination.RodeoTypeId == RodeoTypeIds.Unknown)
                {
                    retval.Success = false;
                    retval.ErrorMessage = $"RuleSetPayoffPercentageOverrideDownloader: RodeoType is null";
                    return retval;
                }
            }
            catch (Exception exception)
            {
                // Exceptions, including those from loading reference data, become a failed result
                // instead of propagating out of Process.
                retval.Success = false;
                retval.ErrorMessage = $"{nameof(RuleSetPayoffPlacesOverrideDownloader)}: {exception.Message}";
            }

            return retval;
        }

        private async Task EnsureReferenceDataLoadedAsync()
        {
            if (RodeoRecord == null || RodeoRecord.RodeoId == 0)
            {
                RodeoRecord = await UnitOfWork.Rodeos.Include(x => x.RodeoType).AsNoTracking().
                FirstOrDefaultAsync(c => c.RodeoId == DestinationRodeoId);
            }
            if(RodeoTypes == null || !RodeoTypes.Any())
            {
                RodeoTypes = await UnitOfWork.RodeoTypes.AsNoTracking().ToListAsync();
            }
            if (RodeoRodeoType == null)
            {
                RodeoRodeoType = RodeoRecord.RodeoType;
            }
        }

        /// <summary>
        /// Returns false for every download type except Download.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Download;
        } 
    }
}
