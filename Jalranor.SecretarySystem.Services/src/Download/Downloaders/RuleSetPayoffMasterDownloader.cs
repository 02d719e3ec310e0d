/*
 * Downloads payoff master rows for rule sets and attaches each one to the destination rodeo.
 * Matching uses RodeoTypeDownloader's source items: when a rule set's type is among them, rows
 * match on type, event, payoff type, finals and go count, and otherwise they match on ZensavanId.
 * Deletion switches to the restore id list when RodeoTypeDownloader reports added or updated
 * types. Unmatched destination rows are trimmed to the rodeo types present in the destination
 * items.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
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
    public class RuleSetPayoffMasterDownloader : DownloaderBase<RuleSetPayoffMasterModel, RodeoTypePayoffMaster>
    {
        public RuleSetPayoffMasterDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork,
            downloadApiClient, logWebApiClient)
        {
            // When no restore is running and no rodeo types changed, the fallback predicate in
            // GetItemsToDeleteCriteria returns this value and so matches every row.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetPayoffMaster;

        protected override RestoreAction RestoreAction => RestoreAction.RuleSetPayoffMaster;

        protected override int GetPrimaryKey(RodeoTypePayoffMaster item)
        {
            return item.RuleSetPayoffMasterId;
        }

        protected override IQueryable<RodeoTypePayoffMaster> GetDestinationItemsSet()
        {
            // Loads each payoff master's RodeoType navigation with the rows.
            return base.GetDestinationItemsSet()
                .Include(x => x.RodeoType);
        }

        protected override Expression<System.Func<RodeoTypePayoffMaster, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override System.Func<RodeoTypePayoffMaster, bool> GetDestinationItemExpression(RuleSetPayoffMasterModel source)
        {
            // Yields null when the dependent downloader is absent or the type is not among its
            // source items, and matching then falls back to ZensavanId.
            var rodeoType = GetDependentDownloader<RodeoTypeDownloader>()?.FindRuleSetInSourceItems(source.RodeoTypeId);

            if (rodeoType != null)
            {
                // Matches on a natural key. For example, a source item for event 4 with two go
                // rounds and no finals matches a local row of the same type with EventId 4,
                // GoCount 2 and Finals false.
                return d => d.RodeoTypeId == rodeoType.RodeoTypeId
                            && d.EventId == source.EventId
                            && d.RodeoPayoffType == source.RodeoPayoffType
                            && d.Finals == source.Finals
                            && d.GoCount == source.GoCount;
            }
            return d => d.ZensavanId == source.ZensavanId;
        }

        protected override Expression<System.Func<RodeoTypePayoffMaster, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            var addedAndUpdatedRodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            // Uses the restore id list whenever a rodeo type was added or updated in this run, not
            // only during a restore.
            if (isRestore || (addedAndUpdatedRodeoTypeIds != null && addedAndUpdatedRodeoTypeIds.Any()))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RuleSetPayoffMasterId);
            }
            return c => DeleteRecords;
        }

        protected override void FilterUnmatchedDestinationItems(IList<RodeoTypePayoffMaster> destinationItems)
        {
            if (SourceItems != null && SourceItems.Any())
            {
                if (destinationItems != null && destinationItems.Count > 0)
                {
                    if (UnmatchedDestinationItems?.Count > 0)
                    {
                        // Unmatched rows are kept only if their type occurs among the destination
                        // items. For example, destination types {A} and unmatched rows of types A
                        // and B leave only the A row.
                        var rodeoTypeIds = destinationItems.Select(x => x.RodeoTypeId).Distinct().ToList();

                        UnmatchedDestinationItems.RemoveAll(z => !rodeoTypeIds.Contains(z.RodeoTypeId));
                        return;
                    }
                }
            }

            // Without source or destination items, or with no unmatched rows, the list is emptied.
            if (UnmatchedDestinationItems != null)
                UnmatchedDestinationItems.Clear();
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>
            {
                typeof(RodeoDownloader),
                typeof(EventDownloader),
                typeof(RodeoTypeDownloader)
            };
        }

        public override bool AppliesTo(DownloadType type) => type == DownloadType.RodeoTypes;

        protected override async Task<DownloaderResult> Process(RuleSetPayoffMasterModel source, RodeoTypePayoffMaster destination)
        {
            var retval = await base.Process(source, destination);

            // Sets only destination RodeoId to be same as current Rodeo,
            // since rule set can only be attach to one rodeo locally

            if (DestinationRodeoId != null)
                destination.RodeoId = DestinationRodeoId.Value;

            // Copies the payload fields, and RodeoId comes from the destination rodeo rather than
            // from the source.
            destination.EventId = source.EventId;
            destination.Finals = source.Finals;
            destination.PayoffMultiplier = source.PayoffMultiplier;
            destination.PayoffDivider = source.PayoffDivider;
            // The model carries the type as an int and the entity as a RodeoTypeIds enum.
            destination.RodeoTypeId = (RodeoTypeIds)source.RodeoTypeId;
            destination.ZensavanId = source.ZensavanId;

            return retval;

        }
    }
}
