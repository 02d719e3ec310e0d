/*
 * Maps downloaded RuleSetPayoffPercentageModel records onto local RuleSetPayoffPercentage rows,
 * and runs only for incremental downloads. Unlike the override downloaders, it does not filter by
 * rodeo. It selects destination rows by the rodeo type ids that RodeoTypeDownloader added or
 * updated, or all rows when there are none. Rows match on a natural key when their rule set is
 * among the downloaded rule sets, and on ZensavanId otherwise. FilterUnmatchedDestinationItems
 * then trims the unmatched list to the rule sets that appear among the destination items.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetPayoffPercentageDownloader : DownloaderBase<RuleSetPayoffPercentageModel, RuleSetPayoffPercentage>
    {
        public RuleSetPayoffPercentageDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logApiClient) :
            base(unitOfWork, downloadApiClient, logApiClient)
        {
            // The fallback delete criterion returns this flag for every row, so it matches all
            // rows while true.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSetPayoffPercentage;
        protected override RestoreAction RestoreAction => RestoreAction.RuleSetPayoffPercentage;
       
        protected override int GetPrimaryKey(RuleSetPayoffPercentage item)
        {
            return item.RuleSetPayoffPercentageId;
        }

        protected override IQueryable<RuleSetPayoffPercentage> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet().Include(x => x.RodeoType);
        }

        protected override Expression<Func<RuleSetPayoffPercentage, bool>> GetDestinationCriteria()
        {
            // Ids {2, 7} select only rows whose RodeoTypeId is 2 or 7.
            var ruleSetIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            if (ruleSetIds != null && ruleSetIds.Any())
            {
                return d => ruleSetIds.Contains((int)d.RodeoTypeId);
            }

            // With no changed rule sets, the whole table is in scope.
            return d => true;
        }

        protected override Func<RuleSetPayoffPercentage, bool> GetDestinationItemExpression(RuleSetPayoffPercentageModel source)
        {
            // A downloaded rule set lets rows match on rule set, event, payoff type, place count
            // and actual place; without one, matching falls back to ZensavanId.
            var ruleSet = GetDependentDownloader<RodeoTypeDownloader>()?.FindRuleSetInSourceItems(source.RodeoTypeId);
            if (ruleSet != null)
            {
                return d =>
                    d.RodeoTypeId == ruleSet.RodeoTypeId &&
                    d.EventId == source.EventId &&
                    d.RulesetPayoffType == source.RodeoPayoffType &&
                    d.NumberPlaces == source.NumberPlaces &&
                    d.ActualPlace == source.ActualPlace;
            }

            return d => d.ZensavanId == source.ZensavanId;
        }

        protected override Expression<Func<RuleSetPayoffPercentage, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            var rodeoTypeIds = GetDependentDownloader<RodeoTypeDownloader>()?.GetAddedAndUpdatedIds();
            // During a restore, or when rule sets changed, deletion is limited to the ids from
            // GetRestoreItemsToDeleteCriteria. Otherwise every row gets the DeleteRecords value.
            if (isRestore || (rodeoTypeIds != null && rodeoTypeIds.Any()))
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RuleSetPayoffPercentageId);
            }

            return c => DeleteRecords;
        }

        /// <summary>
        /// Works in place on UnmatchedDestinationItems. When the source has items and the
        /// destination list is non-empty, only unmatched rows whose rule set occurs in that list
        /// survive. For example, with destination types {2, 7}, an unmatched row of type 9 is
        /// removed and one of type 2 is kept. In every other case the unmatched list is emptied.
        /// </summary>
        protected override void FilterUnmatchedDestinationItems(IList<RuleSetPayoffPercentage> destinationItems)
        {
            if (SourceItems?.Any() is true && destinationItems != null && destinationItems.Count > 0)
            {
                // First check if we have any unmatched items to handle
                if (UnmatchedDestinationItems?.Count > 0)
                {
                    var ruleSetIds = destinationItems
                        .Select(x => x.RodeoTypeId)
                        .Distinct()
                        .ToList();

                    UnmatchedDestinationItems.RemoveAll(z => !ruleSetIds.Contains(z.RodeoTypeId));
                }
            }
            else
            {
                UnmatchedDestinationItems?.Clear();
            }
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
            return type == DownloadType.Incremental;
        }
    }
}
