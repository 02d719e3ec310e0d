/*
 * Downloads rule sets for a rodeo download and matches them to local rows by rule set type and
 * version instead of by local key. GetDestinationCriteria limits the local rows to those whose
 * type and version equal a downloaded model, and GetDestinationItemExpression pairs each model
 * with a local row on the same two values. After the base class has the destination items,
 * FinalProcessing points the destination rodeo at the rule set that matches the first downloaded
 * model. Other downloaders look up downloaded models through the two Find methods.
 */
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
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RuleSetDownloader : DownloaderBase<RuleSetModel, RuleSet>
    {
        public RuleSetDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) 
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With this false, the constant predicate from GetItemsToDeleteCriteria matches no
            // local rule set.
            DeleteRecords = false;
        }

        public override List<Type> GetDependencies()
        {
            // Lists RodeoDownloader as this downloader's only dependency.
            return new List<Type>
            {
                typeof(RodeoDownloader)
            };
        }

        protected override DownloadAction DownloadAction => DownloadAction.RuleSet;
        protected override RestoreAction RestoreAction => RestoreAction.RuleSet;

        protected override int GetPrimaryKey(RuleSet item)
        {
            return item.RuleSetId;
        }

        protected override Expression<Func<RuleSet, bool>> GetDestinationCriteria()
        {
            List<int> ruleSetIds = new List<int>();
            if (SourceItems != null && SourceItems.Any())
            {
                // Loads the whole RuleSets table once, so each downloaded model is matched in
                // memory instead of with one query per model.
                List<RuleSet> ruleSetList = UnitOfWork.RuleSets.ToList();
                foreach (RuleSetModel downloadedRuleSet in SourceItems)
                {
                    // For example, a downloaded model of type T and version 3 picks up the local
                    // row of type T and version 3 whatever its RuleSetId is. A model with no local
                    // counterpart adds no id.
                    RuleSet localRuleSet = ruleSetList.FirstOrDefault(x => x.RuleSetType == downloadedRuleSet.RuleSetType && x.Version == downloadedRuleSet.Version);
                    if (localRuleSet != null)
                    {
                        ruleSetIds.Add(localRuleSet.RuleSetId);
                    }
                }
            }

            // When SourceItems is null or empty the list stays empty, and the predicate matches no
            // local rule set.
            return r => ruleSetIds.Contains(r.RuleSetId);
        }

        protected override Expression<Func<RuleSet, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {          
            // The entity is ignored, so every row gets the same answer, taken from DeleteRecords.
            return c => DeleteRecords; 
        }

        protected override Func<RuleSet, bool> GetDestinationItemExpression(RuleSetModel source)
        {
            return r => r.RuleSetType == source.RuleSetType && r.Version == source.Version;
        }

        public override bool AppliesTo(DownloadType type)
        {
            // This downloader runs only for rodeo downloads.
            return type == DownloadType.Rodeo;
        }

        protected async override Task FinalProcessing(IList<RuleSet> destinationItems)
        {
            if (SourceItems?.Count > 0)
            {
                // Include loads the rodeo's current RuleSet so that its type and version can be
                // compared below.
                Rodeo rodeo = UnitOfWork.Rodeos.Include(x => x.RuleSet).FirstOrDefault(r => r.RodeoId == DestinationRodeoId);
                RuleSetModel firstRuleSet = SourceItems.FirstOrDefault();
                // The first downloaded model is taken as the rodeo's rule set. Reassignment is
                // tried only when the rodeo's current rule set differs from it in type or version.
                // A missing rodeo also gets into this branch, but it is stopped before any
                // assignment.
                if (firstRuleSet == null || (rodeo?.RuleSet?.RuleSetType != firstRuleSet.RuleSetType || rodeo?.RuleSet?.Version != firstRuleSet.Version))
                {
                    if (destinationItems?.Count > 0 && firstRuleSet != null)
                    {
                        // An exact type and version match among the destination items is
                        // preferred.
                        RuleSet associatedRuleSet = destinationItems.FirstOrDefault(x => x.RuleSetType == firstRuleSet.RuleSetType && x.Version == firstRuleSet.Version);
                        if (associatedRuleSet == null)
                        {
                            // Fallback is the highest version of the same type. For example, with
                            // local versions 1 and 2 of type T and no exact match, version 2 is
                            // chosen.
                            associatedRuleSet = destinationItems.Where(x => x.RuleSetType == firstRuleSet.RuleSetType).OrderByDescending(x => x.Version).FirstOrDefault();
                        }

                        if (associatedRuleSet != null && rodeo != null)
                        {
                            // The navigation property and the foreign key are both set so that
                            // they agree.
                            rodeo.RuleSet = associatedRuleSet;
                            rodeo.RuleSetId = associatedRuleSet.RuleSetId;
                        }
                    }
                }
            }

            // The base processing runs in every case, whether or not the rodeo was changed.
            await base.FinalProcessing(destinationItems);
        }

        public RuleSetModel FindRuleSetInSourceItems(int ruleSetId)
        {
            // Returns null when there are no source items or no model has this RuleSetId.
            // RuleSetEventBracketConfigurationDownloader calls this to resolve a configuration's
            // parent rule set.
            return SourceItems?.FirstOrDefault(x => x.RuleSetId == ruleSetId);
        }

        public RuleSetModel FindRuleSetInSourceItemsByZensavanId(int ruleSetZensavanId)
        {
            // Same lookup as FindRuleSetInSourceItems, but keyed on ZensavanId.
            return SourceItems?.FirstOrDefault(x => x.ZensavanId == ruleSetZensavanId);
        }
    }
}
