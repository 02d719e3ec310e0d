/*
 * Downloads the bracket configurations of each rule set and event for a rodeo download, after the
 * rodeo, rule set and event downloaders. It depends on RuleSetDownloader in three ways: that
 * downloader's added and updated ids narrow which local rows are compared, they switch deletion to
 * the restore id list, and its downloaded models let each configuration be matched by rule set
 * type, version and event. FilterUnmatchedDestinationItems then keeps only the unmatched local
 * rows that belong to rule sets present among the destination items.
 */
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
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetEventBracketConfigurationDownloader : DownloaderBase<RuleSetEventBracketConfigurationModel, RuleSetEventBracketConfiguration>
    {
        public RuleSetEventBracketConfigurationDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) 
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With this true, the fallback predicate at the end of GetItemsToDeleteCriteria
            // matches every configuration.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetEventBracketConfiguration;
        protected override RestoreAction RestoreAction => RestoreAction.RuleSetEventBracketConfiguration;

        #region Override Methods
        protected override int GetPrimaryKey(RuleSetEventBracketConfiguration item)
        {
            return item.RuleSetEventBracketConfigurationId;
        }

        protected override IQueryable<RuleSetEventBracketConfiguration> GetDestinationItemsSet()
        {
            // The Include makes sure the RuleSet navigation is loaded, because both the criteria
            // and the per-item match read d.RuleSet.
            return base.GetDestinationItemsSet().Include(x => x.RuleSet);
        }

        protected override Expression<Func<RuleSetEventBracketConfiguration, bool>> GetDestinationCriteria()
        {
            // This is null when no RuleSetDownloader is available.
            List<int> ruleSetIds = GetDependentDownloader<RuleSetDownloader>()?.GetAddedAndUpdatedIds();
            if(ruleSetIds != null && ruleSetIds.Any())
            {
                return d => ruleSetIds.Contains(d.RuleSet.RuleSetId); 
            }

            // When no rule set was added or updated, every local configuration is compared.
            return d => true;
        }

        protected override Func<RuleSetEventBracketConfiguration, bool> GetDestinationItemExpression(RuleSetEventBracketConfigurationModel source)
        {
            // A configuration is matched by its rule set's type and version plus event, since
            // local keys differ between systems; without the parent in this download, it falls
            // back to ZensavanId.
            var ruleSet = GetDependentDownloader<RuleSetDownloader>()?.FindRuleSetInSourceItems(source.RuleSetId);
            if (ruleSet != null)
            {
                // For example, a source row with RuleSetId 5 resolves to a model of type T and
                // version 2. It then matches the local row whose RuleSet has type T and version 2
                // and whose EventId is the same.
                return d => d.RuleSet.RuleSetType == ruleSet.RuleSetType && d.RuleSet.Version == ruleSet.Version && d.EventId == source.EventId;
            }

            return d => d.ZensavanId == source.ZensavanId;
        }

        protected override Expression<Func<RuleSetEventBracketConfiguration, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            List<int> addedAndUpdatedIds = GetDependentDownloader<RuleSetDownloader>()?.GetAddedAndUpdatedIds();
            // Deletion is limited to specific ids during a restore, or whenever the rule set
            // download changed any rows.
            if (isRestore || (addedAndUpdatedIds != null && addedAndUpdatedIds.Any()))
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria(); 
                return c => ids.Contains(c.RuleSetEventBracketConfigurationId);
            }
            // Otherwise the outcome rests on DeleteRecords, which the constructor sets to true, so
            // every row matches.
            return c => DeleteRecords;
        }

        protected override void FilterUnmatchedDestinationItems(IList<RuleSetEventBracketConfiguration> destinationItems)
        {
            // Unmatched rows are trimmed only when there are both source items and destination
            // items.
            if (SourceItems?.Any() == true && destinationItems?.Count > 0)
            {
                if (UnmatchedDestinationItems?.Count > 0)
                {
                    // Get rule set ids affected by restore process
                    List<int> ruleSetIds =   destinationItems.Select(x => x.RuleSetId).Distinct().ToList();
                    // For example, if the destination items belong to rule sets 4 and 7, an
                    // unmatched row from rule set 9 is dropped, and unmatched rows from rule sets
                    // 4 and 7 stay.
                    UnmatchedDestinationItems.RemoveAll(z => !ruleSetIds.Contains(z.RuleSetId));
                }
                return;
            }

            // When either side is empty, no unmatched rows are kept.
            UnmatchedDestinationItems?.Clear();
        }
        #endregion Override Methods

        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
                 typeof(RodeoDownloader),
                 typeof(RuleSetDownloader),
                 typeof(EventDownloader)
            };
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Rodeo;
        }
    }
}
