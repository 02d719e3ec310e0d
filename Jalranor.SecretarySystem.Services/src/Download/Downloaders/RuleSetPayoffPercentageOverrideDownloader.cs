/*
 * Downloads rule set payoff percentage override records into the local database during a
 * secretary-system rodeo download, on top of DownloaderBase. The RodeoTypeDownloader dependency
 * steers three decisions: which destination rows are in scope, how a source record finds its local
 * row, and whether deletion is limited to restore ids. Process runs the base mapping first, then
 * stamps each record with the destination rodeo and a rodeo type. That type is the rodeo's own
 * type, or else the Standard type. Rodeo and rodeo type data are loaded lazily and cached in
 * properties for later records.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetPayoffPercentageOverrideDownloader :
        DownloaderBase<RuleSetPayoffPercentageOverrideModel, RuleSetPayoffPercentageOverride>
    {
        public RuleSetPayoffPercentageOverrideDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // The fallback delete criterion returns this flag for every row, so setting it true
            // makes every row that reaches that criterion a deletion candidate.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetPayoffPercentageOverride;
        protected override RestoreAction RestoreAction => RestoreAction.RuleSetPayoffPercentageOverride;

        public override List<Type> GetDependencies()
        {
            // RodeoTypeDownloader is queried through GetDependentDownloader in the criteria
            // methods below, and a null result there falls back to rodeo-only or ZensavanId
            // behaviour.
            return new List<Type> { typeof(RodeoDownloader), typeof(RodeoTypeDownloader), typeof(EventDownloader) };
        }

        protected override int GetPrimaryKey(RuleSetPayoffPercentageOverride item)
        {
            return item.RuleSetPayoffPercentageId;
        }

        protected override IQueryable<RuleSetPayoffPercentageOverride> GetDestinationItemsSet()
        {
            // Eager-loads the RodeoType navigation for the destination rows.
            return base.GetDestinationItemsSet().Include(x => x.RodeoType);
        }


        protected override Expression<Func<RuleSetPayoffPercentageOverride, bool>> GetDestinationCriteria()
        {
            // RodeoTypeId is cast to int so it can be compared against the int id list; with ids
            // {3, 7}, only rows of rule sets 3 or 7 in the destination rodeo are in scope.
            var rodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            if (rodeoTypeIds != null && rodeoTypeIds.Any())
            {
                return d =>
                    rodeoTypeIds.Contains((int)d.RodeoTypeId) && d.RodeoId == DestinationRodeoId;
            }
            // When no rule sets were added or updated, every row of the destination rodeo is in
            // scope.
            return d => d.RodeoId == DestinationRodeoId;
        }


        protected override Func<RuleSetPayoffPercentageOverride, bool> GetDestinationItemExpression(
            RuleSetPayoffPercentageOverrideModel source)
        {
            // A rule set found among the downloaded rule sets lets a record be matched by its
            // content (rule set, event, payoff type, number of places, actual place) rather than
            // by ZensavanId.
            var ruleSet = GetDependentDownloader<RodeoTypeDownloader>()?
                .FindRuleSetInSourceItems(source.RodeoTypeId);

            // Compares against the found rule set's RodeoTypeId instead of the source's raw
            // RodeoTypeId.
            if (ruleSet != null)
            {
                return d =>
                    d.RodeoTypeId == ruleSet.RodeoTypeId && d.EventId == source.EventId &&
                    d.RodeoPayoffType == source.RodeoPayoffType &&
                    d.NumberPlaces == source.NumberPlaces &&
                    d.ActualPlace == source.ActualPlace;
            }
            return d => d.ZensavanId == source.ZensavanId;
        }


        protected override Expression<Func<RuleSetPayoffPercentageOverride, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            var rodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();


            // A restore, or any added or updated rule set, limits deletion to the ids from
            // GetRestoreItemsToDeleteCriteria.
            if (isRestore ||  (rodeoTypeIds != null && rodeoTypeIds.Any()))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RuleSetPayoffPercentageId);
            }
            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(RuleSetPayoffPercentageOverrideModel source, RuleSetPayoffPercentageOverride destination)
        {
            // base.Process runs first; the RodeoId and RodeoTypeId assignments below come after it
            // and adjust its result.
            var result = await base.Process(source, destination);

            // DestinationRodeoId is nullable; when it is null, RodeoId keeps whatever value it
            // already has.
            var destinationRodeoId = DestinationRodeoId;

            try
            {
                await EnsureReferenceDataLoadedAsync();

                if (destinationRodeoId != null)
                    destination.RodeoId = destinationRodeoId.Value;


                // The rodeo's own type wins; if it is null, the Standard entry from RodeoTypes is
                // used, and if that is also missing the default value signals failure.
                destination.RodeoTypeId = RodeoRodeoType != null ? RodeoRodeoType.RodeoTypeId :
                    RodeoTypes?.FirstOrDefault(x => x.RodeoTypeId == RodeoTypeIds.Standard)?.RodeoTypeId ??
                                          default(RodeoTypeIds);

                // The record is marked failed but still returned, and the destination keeps the
                // fields already assigned.
                if (destination.RodeoTypeId == default(RodeoTypeIds))
                {
                    result.Success = false;
                    result.ErrorMessage = "RuleSetPayoffPercentageOverrideDownloader: RodeoType is null";
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading reference data or assigning fields is turned into a
                // failed result rather than propagated.
                result.Success = false;
                result.ErrorMessage = "RuleSetPayoffPercentageOverrideDownloader: " + ex.Message;
            }

            return result;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.SecretarySystemRodeo;
        }

        /// <summary>
        /// Holds all rodeo types, read without change tracking, and reloaded only while null or
        /// empty.
        /// </summary>
        public List<RodeoType> RodeoTypes { get; set; } 
        Rodeo RodeoRecord { get; set; }
        RodeoType RodeoRodeoType { get; set; }
        async Task EnsureReferenceDataLoadedAsync()
        {
            // Reloads when nothing is cached or the cached rodeo has id 0; a query that matches
            // nothing leaves it null, so the next call retries.
            if (RodeoRecord == null || RodeoRecord.RodeoId == 0)
            {
                RodeoRecord = await UnitOfWork.Rodeos.Include(x => x.RodeoType).AsNoTracking()
                    .FirstOrDefaultAsync(c => c.RodeoId == DestinationRodeoId);
            }

            if (RodeoTypes == null || !RodeoTypes.Any())
            {
                RodeoTypes = await UnitOfWork.RodeoTypes.AsNoTracking().ToListAsync();
            }

            // If the rodeo has no type, this stays null and is re-read on every call, letting
            // Process fall back to Standard each time.
            if (RodeoRodeoType == null)
            {
                RodeoRodeoType = RodeoRecord.RodeoType;
            }

        }
    }
}
