/*
 * Downloads rule set payoff places records into the local database for secretary-system rodeo
 * downloads, on top of DownloaderBase. Like the percentage override downloader, it uses
 * RodeoTypeDownloader's added/updated ids to narrow destination rows and to switch deletion to
 * restore ids. It also uses that downloader's source rule sets to match records by content instead
 * of by ZensavanId. Destination scope is not tied to one rodeo. Unmatched destination items are
 * trimmed to the rule sets present in the destination list. Process adds nothing to the base
 * mapping.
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
    public class RuleSetPayoffPlacesDownloader :
        DownloaderBase<RuleSetPayoffPlacesModel, RuleSetPayoffPlaces>
    {
        public RuleSetPayoffPlacesDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Makes the fallback delete criterion true for every row it is applied to.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetPayoffPlaces;

        protected override RestoreAction RestoreAction => RestoreAction.RuleSetPayoffPlaces;

        protected override int GetPrimaryKey(RuleSetPayoffPlaces item)
        {
            return item.RuleSetPayoffPlacesId;
        }


        protected override IQueryable<RuleSetPayoffPlaces> GetDestinationItemsSet()
        {
            // Loads RodeoType because the content match below reads d.RodeoType.RodeoTypeId in
            // memory.
            return base.GetDestinationItemsSet().Include(x => x.RodeoType);
        }


        protected override Expression<Func<RuleSetPayoffPlaces, bool>> GetDestinationCriteria()
        {
            var ruleSetIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            // With ids {2, 5}, only rows whose rule set is 2 or 5 are in scope.
            if (ruleSetIds != null && ruleSetIds.Any())
            {
                return d =>
                    ruleSetIds.Contains((int)d.RodeoTypeId);
            }
            // With no added or updated rule sets, every row is in scope, not only those of one
            // rodeo.
            return d => true;
        }


        protected override Func<RuleSetPayoffPlaces, bool> GetDestinationItemExpression(
            RuleSetPayoffPlacesModel source)
        {
            // With a matching downloaded rule set, a record is matched on rule set, event, payoff
            // type, go and money ranges and finals flag; otherwise on ZensavanId.
            var rodeoType = GetDependentDownloader<RodeoTypeDownloader>()?.
                FindRuleSetInSourceItems(source.RodeoTypeId);

            if (rodeoType != null)
            {
                // This is a Func evaluated in memory, so d.RodeoType must already be loaded; a
                // null navigation would throw here.
                return d =>
                    d.RodeoType.RodeoTypeId == rodeoType.RodeoTypeId && d.EventId == source.EventId &&
                    d.RodeoPayoffType == source.RodeoPayoffType && d.LowerGo == source.LowerGo &&
                    d.UpperGo == source.UpperGo && d.LowerMoney == source.LowerMoney &&
                    d.UpperMoney == source.UpperMoney && d.HasFinals == source.HasFinals;
            }
            return d => d.ZensavanId == source.ZensavanId;
        }


        protected override Expression<Func<RuleSetPayoffPlaces, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            var rodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();

            // A restore, or any added or updated rule set, limits deletion to the ids from
            // GetRestoreItemsToDeleteCriteria, keyed by RuleSetPayoffPlacesId.
            if (isRestore || (rodeoTypeIds != null && rodeoTypeIds.Any()))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RuleSetPayoffPlacesId);
            }
            return c => DeleteRecords;
        }

        protected override void FilterUnmatchedDestinationItems(IList<RuleSetPayoffPlaces> destinationItems)
        {
            // Trimming happens only when both source items and destination items exist.
            if (SourceItems?.Any() == true && destinationItems != null && destinationItems.Count > 0)
            {
                if (UnmatchedDestinationItems?.Count > 0)
                {
                    // Keeps only unmatched items whose rule set appears in destinationItems; with
                    // destination rule sets {2, 5} and unmatched items in 2, 5 and 9, the one in 9
                    // is removed.
                    var ruleSetIds = destinationItems.Select(x => x.RodeoTypeId).Distinct().ToList();
                    UnmatchedDestinationItems.RemoveAll(z => !ruleSetIds.Contains(z.RodeoTypeId));

                }
            }
            else
            {
                // With no source items, or an empty or null destination list, all unmatched items
                // are dropped.
                UnmatchedDestinationItems?.Clear();
            }

        }


        protected override async Task<DownloaderResult> Process(
            RuleSetPayoffPlacesModel source,
            RuleSetPayoffPlaces destination)
        {
            // Adds nothing beyond the base mapping, so records get no rodeo or rodeo type stamping
            // here.
            return await base.Process(source, destination);
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(EventDownloader),
                typeof(RodeoTypeDownloader)
            };
        }

        public override bool AppliesTo(DownloadType type)
        {
            // Runs only for secretary-system rodeo downloads.
            return type == DownloadType.SecretarySystemRodeo;
        }
    }
}
