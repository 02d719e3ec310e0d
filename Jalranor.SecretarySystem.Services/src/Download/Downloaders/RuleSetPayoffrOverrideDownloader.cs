/*
 * Maps downloaded RuleSetPayoffOverrideModel records onto local RulesetPayoffOverride rows of the
 * destination rodeo, and runs only for incremental downloads. Rows match on event, payoff type and
 * place alone, and RodeoTypeDownloader appears only in the dependency list. Deletions come from
 * GetRestoreItemsToDeleteCriteria during a restore or while DeleteRecords is set, which the
 * constructor does. Process runs the base processing, then loads and caches reference data and
 * stamps the destination rodeo id onto the row.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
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
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetPayoffrOverrideDownloader : DownloaderBase<RuleSetPayoffOverrideModel, RulesetPayoffOverride>
    {
        public RuleSetPayoffrOverrideDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) :
            base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Makes GetItemsToDeleteCriteria take its id-based branch, unless the flag is cleared
            // later.
            DeleteRecords = true;
        }
        
        protected override DownloadAction DownloadAction => DownloadAction.RulesetPayoffOverride; 
        protected override RestoreAction RestoreAction => RestoreAction.RulesetPayoffOverride; 

        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(RodeoTypeDownloader),
                typeof(EventDownloader)
            };
        }

        protected override int GetPrimaryKey(RulesetPayoffOverride item)
        {
            return item.RulesetPayoffOverrideId;
        }

        protected override IQueryable<RulesetPayoffOverride> GetDestinationItemsSet()
        {
            return base
                .GetDestinationItemsSet();
        }
        
        protected override Func<RulesetPayoffOverride, bool> GetDestinationItemExpression(RuleSetPayoffOverrideModel source)
        {
            // Two source records that share event, payoff type and place resolve to the same
            // destination row.
            return d =>
                d.EventId == source.EventId &&
                d.RodeoPayoffType == source.RodeoPayoffType &&
                d.Place == source.Place;
        }
        
        protected override Expression<Func<RulesetPayoffOverride, bool>> GetDestinationCriteria()
        {
            // Limits the destination rows to those already assigned to the destination rodeo.
            return d =>
                d.RodeoId == DestinationRodeoId;
        }
        
        protected override Expression<Func<RulesetPayoffOverride, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // When not restoring and DeleteRecords is false, the fallback predicate is false for
            // every row, so nothing is deleted.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RulesetPayoffOverrideId);
            }
            
            return c => DeleteRecords;
        }

        /// <summary>
        /// Errors from loading reference data are caught and recorded on the result. When
        /// DestinationRodeoId has no value, RodeoId is left as it is.
        /// </summary>
        protected override async Task<DownloaderResult> Process(RuleSetPayoffOverrideModel source, RulesetPayoffOverride destination)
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
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = $"RuleSetPayoffrOverrideDownloader: {ex.Message}";
            }

            return retval;
        }
        
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Incremental;
        }

        /// <summary>
        /// These caches persist on the instance, so the database is queried only on the first
        /// Process call that finds them empty.
        /// </summary>
        public List<RodeoType> RodeoTypes { get; set; }
        private Rodeo RodeoRecord { get; set; }
        private RodeoType RodeoRodeoType { get; set; }

        /// <summary>
        /// Each cache is filled only while empty. A rodeo lookup that finds nothing leaves
        /// RodeoRecord null, so the next call repeats the query.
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

            if (RodeoTypes is null || !RodeoTypes.Any())
            {
                RodeoTypes = await UnitOfWork.RodeoTypes.AsNoTracking().ToListAsync();
            }

            if (RodeoRodeoType is null)
            {
                RodeoRodeoType = RodeoRecord.RodeoType;
            }
        }
    }
}
