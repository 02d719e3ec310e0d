using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// EntityType: RuleSetGoPositionDefault
    /// Services: Downloading GoPositionDefault
    /// </summary>
    public class RuleSetGoPositionDefaultDownloader :
        DownloaderBase<RuleSetGoPositionDefaultModel, RuleSetGoPositionDefault>
    {
        /// <summary>
        /// GoPositionDefault service constructor.
        /// </summary>
        /// <param name="unitOfWork">The unit of work parameter.</param>
        /// <param name="downloadApiClient">The <see cref="IDownloadApiClient"/> to use when downloading.</param>
        /// <param name="logWebApiClient">The <see cref="ILogWebApiClient"/> the download's task log goes to.</param>
        public RuleSetGoPositionDefaultDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Enables removal of local records that are no longer present in the source; the
            // delete criteria below fall back to this flag.
            DeleteRecords = true;
        }

        /// <summary>
        /// Action used when downloading RuleSetGoPositionDefault records.
        /// </summary>
        protected override DownloadAction DownloadAction => DownloadAction.RuleSetGoPositionDefaults;

        /// <summary>
        /// RestoreAction used when PreDownload or PostDownload database changes are required.
        /// </summary>
        protected override RestoreAction RestoreAction => RestoreAction.RuleSetGoPositionDefaults;

        /// <summary>
        /// This EntityType primary key is used to add new records and clean
        /// the local RuleSetGoPositionDefault repository.
        /// </summary>
        /// <param name="item">The RuleSetGoPositionDefault used to calculate the primary key.</param>
        /// <returns>The RuleSetGoPositionDefault.RuleSetGoPositionDefaultId</returns>
        protected override int GetPrimaryKey(RuleSetGoPositionDefault item)
        {
            return item.RuleSetGoPositionDefaultId;
        }


        /// <summary>
        /// Used to retrieve the destination items set include any member properties of
        /// the destination entity type.
        /// </summary>
        /// <returns>The destination items set.</returns>
        protected override IQueryable<RuleSetGoPositionDefault> GetDestinationItemsSet()
        {
            // RuleSet is loaded eagerly because the criteria and matching below read
            // RuleSet.RuleSetId, RuleSetType and Version.
            return base.GetDestinationItemsSet().Include(x => x.RuleSet);
        }

        /// <summary>
        /// Get expression used to filter which destination items are considered.
        /// When rule sets were added or updated, only items belonging to those rule sets are used.
        /// </summary>
        /// <returns>Expression filter.</returns>
        protected override Expression<Func<RuleSetGoPositionDefault, bool>> GetDestinationCriteria()
        {
            // Null when no RuleSetDownloader is available, which the check below treats like an
            // empty list.
            List<int> ruleSetIds = GetDependentDownloader<RuleSetDownloader>()?.GetAddedAndUpdatedIds();

            if (ruleSetIds != null && ruleSetIds.Any())
            {
                // The id list is captured by the expression, so the query is limited to rule sets
                // the rule set downloader added or updated in this run.
                return d => ruleSetIds.Contains(d.RuleSet.RuleSetId);
            }

            // With no changed rule sets, or no rule set downloader available, every local record
            // is considered.
            return d => true;
        }


        /// <summary>
        /// Used to return the validation query object based on the source model.
        /// This query determines if a given item already exists in the destination storage.
        /// This will catch possible breaches of the db unique constraint.
        /// </summary>
        /// <param name="source">The source model to validate</param>
        /// <returns>True if the item already exists; otherwise, false.</returns>
        protected override Func<RuleSetGoPositionDefault, bool> GetDestinationItemExpression(RuleSetGoPositionDefaultModel source)
        {
            // get ruleSet used to find RuleSetGoPositionDefault
            var ruleSet = GetDependentDownloader<RuleSetDownloader>()?.FindRuleSetInSourceItems(source.RuleSetId);

            // if no rule set use ZensavanId to find RuleSetGoPositionDefault
            if (ruleSet == null)
            {
                // Without a matching source rule set the natural key cannot be built, so matching
                // falls back to ZensavanId alone.
                return d => d.ZensavanId == source.ZensavanId;
            }

            // else use rule set and other properties to find RuleSetGoPositionDefault
            return d => d.RuleSet.RuleSetType == ruleSet.RuleSetType &&
            d.RuleSet.Version == ruleSet.Version &&
            d.EventId == source.EventId &&
            d.CompetitionType == source.CompetitionType &&
            d.GoType == source.GoType &&
            d.GoSequenceNumber == source.GoSequenceNumber &&
            d.Position == source.Position;
        }

        /// <summary>
        /// Get expression used to filter which destination items should be deleted.
        /// This expression is primarily used by restore when existing data may be associated
        /// with RuleSetGoPositionDefaults from the source, but have different ZensavanIds.
        /// </summary>
        /// <param name="isRestore">Flag used to indicate that a restore is in process.</param>
        /// <returns>Expression  filter.</returns>
        protected override Expression<Func<RuleSetGoPositionDefault, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Read again here rather than shared with the destination criteria, so each method
            // works on its own.
            List<int> addedAndUpdatedRuleSetIds = GetDependentDownloader<RuleSetDownloader>()?.GetAddedAndUpdatedIds();

            // A restore, or any rule set added or updated in this run, switches deletion to the
            // explicit id list from the base restore logic; otherwise every candidate is deleted
            // only when DeleteRecords is set.
            if (isRestore || (addedAndUpdatedRuleSetIds?.Any() ?? false))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return t => ids.Contains(t.RuleSetGoPositionDefaultId);
            }

            return t => DeleteRecords;
        }

        /// <summary>
        /// Filter the unmatched destination items to determine if they should be deleted
        /// or not. With this downloader unmatched destination items need to be associated
        /// with a RuleSet that has been to updated target source ruleSets.
        /// </summary>
        /// <param name="destinationItems">Unmatched destination items.</param>
        protected override void FilterUnmatchedDestinationItems(IList<RuleSetGoPositionDefault> destinationItems)
        {
            // without source items no unmatched destination items are kept.
            bool hasSourceItems = SourceItems?.Any() ?? false;

            if (hasSourceItems && destinationItems != null && destinationItems.Count > 0)
            {
                // Unmatched items are kept only when they share a rule set with the given
                // destination items; for example, destination rule sets {3, 5} keep unmatched
                // items of rule set 5 and drop those of rule set 7.
                if (UnmatchedDestinationItems?.Count > 0)
                {
                    // get list of the unique ruleSetIds used in destination items.
                    List<int> ruleSetIds = destinationItems.Select(x => x.RuleSetId).Distinct().ToList();

                    // remove any destination items not associated with ruleSetIds
                    UnmatchedDestinationItems.RemoveAll(z => !ruleSetIds.Contains(z.RuleSetId));
                    // Returning here skips the clear below, so the filtered list survives.
                    return;
                }
            }
            // Reached with no source items, no destination items or nothing unmatched, so no
            // unmatched item is kept.
            UnmatchedDestinationItems?.Clear();
        }


        /// <summary>
        /// Return the list of EntityTypes dependencies.
        /// </summary>
        /// <returns>Dependecies.</returns>
        public override List<Type> GetDependencies()
        {
            // These downloaders must run first, since the matching and filtering above depend on
            // the rule set downloader's results.
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(EventDownloader),
                typeof(RuleSetDownloader)
            };
        }


        /// <summary>
        /// Provides indication that this is the type of downloader to use to download the specified
        /// download type.
        /// </summary>
        /// <param name="type">The type of download to test for.</param>
        /// <returns>True if this downloader should be used; otherwise, false.</returns>
        public override bool AppliesTo(DownloadType type)
        {
            // Only the Pcs download type uses this downloader.
            return type == DownloadType.Pcs;
        }
    }
}
