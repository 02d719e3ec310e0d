/*
 * Brings the local payoff-percentage rows in line with a downloaded rodeo's rows. Rule sets are
 * paired by RuleSetType and Version because local and downloaded RuleSetId values are separate.
 * Three in-memory passes build a remove list and an add list, and change Percentage in place, all
 * keyed on rule set, EventId, NumberPlaces and ActualPlace. Adds and removes are queued and saved
 * only when PreviewOnly is false, while the counts go to the download summary in both modes.
 * Failures are caught and recorded through CreateError, and the base Response is returned.
 */
using Jalranor.ScoreService.Contracts;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Save step with Order 5, one above RulesetPayoffPlaces. It reads DownloadedRodeoData and
    /// writes PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.
    /// </summary>
    public class RulesetPayoffPercentages : SaveItemBase, ISaveItem
    {
        public RulesetPayoffPercentages(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        public string Description => "Save RuleSet Percentages";

        public int Order => 5;
        /// <summary>
        /// Cancellation is checked only once, before any work. A null or empty downloaded list
        /// skips everything, leaves the summary untouched and returns Response as it is.
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Handle Rulesets Payoff Percentage
                if (token.IsCancellationRequested == false && saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPercentages != null && saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPercentages.Count > 0)
                {
                    RuleSetPayoffPercentage findExistingPayoffPercents;

                    Data.Local.Entity.RuleSet findRuleSet;
                    ScoreService.Entity.RuleSet findDownloadedRuleSet;

                    // Both tables are loaded whole with AsNoTrackingIf(PreviewOnly), so every
                    // lookup below runs in memory against these lists.
                    var existingRuleSetPayoffPercents = UnitOfWork.RuleSetPayoffPercentages.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    var addRecords = new List<RuleSetPayoffPercentage>();
                    var removeRecords = new List<RuleSetPayoffPercentage>();
                    var existingRuleSets = UnitOfWork.RuleSets.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    // Ids of existing rows that some downloaded row matched. Together with the
                    // updated ids, this list yields the Unchanged count.
                    var findExistingRuleSetPayoffPercentsIDs = new List<int>();
                    var actualUpdatedRuleSetPayoffPercentsIDs = new List<int>();

                    // Removal pass: a local row is dropped only when its rule set has a downloaded
                    // counterpart and no downloaded row under that counterpart's id has the same
                    // EventId, NumberPlaces and ActualPlace. Rows whose rule set is absent from
                    // the download are kept.
                    foreach (var currentRecord in existingRuleSetPayoffPercents)
                    {
                        findRuleSet = existingRuleSets.FirstOrDefault(x => x.RuleSetId == currentRecord.RuleSetId);
                        // For example, local rule set 7 with type A and version 2 pairs with
                        // downloaded rule set 31 of type A and version 2. The downloaded rows are
                        // then searched under RuleSetId 31.
                        findDownloadedRuleSet = findRuleSet != null ? saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetType == findRuleSet.RuleSetType && x.Version == findRuleSet.Version) : null;

                        if (findDownloadedRuleSet != null)
                        {
                            var downlodedPayoffPercentRecord = saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPercentages.Any(x=> x.RuleSetId == findDownloadedRuleSet.RuleSetId
                                                                                                                                    && x.EventId == currentRecord.EventId
                                                                                                                                    && x.NumberPlaces == currentRecord.NumberPlaces
                                                                                                                                    && x.ActualPlace == currentRecord.ActualPlace);

                            if (downlodedPayoffPercentRecord == false)
                            {
                                removeRecords.Add(currentRecord);
                            }
                        }
                    }

                    // Add pass: each downloaded row is mapped the other way, from its downloaded
                    // rule set id to type and version, then to the local rule set. Rows whose rule
                    // set has no local counterpart are skipped, and rows with no existing key
                    // match become new entities.
                    foreach (var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPercentages)
                    {
                        findDownloadedRuleSet = saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);
                        findRuleSet = findDownloadedRuleSet != null ? existingRuleSets.FirstOrDefault(x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version) : null;

                        if ( existingRuleSetPayoffPercents.Any(x=>
                                                               findRuleSet !=null && x.RuleSetId == findRuleSet.RuleSetId
                                                               && x.EventId == newRecord.EventId
                                                               && x.NumberPlaces == newRecord.NumberPlaces
                                                               && x.ActualPlace == newRecord.ActualPlace) == false &&
                            findRuleSet != null)
                        {
                            // New rows carry RuleSetPayoffPercentageId 0 and the local RuleSetId,
                            // not the downloaded one.
                            addRecords.Add(new RuleSetPayoffPercentage
                            {
                                RuleSetPayoffPercentageId = 0,
                                RuleSetId = findRuleSet.RuleSetId,
                                EventId = newRecord.EventId,
                                NumberPlaces = newRecord.NumberPlaces,
                                ActualPlace = newRecord.ActualPlace,
                                Percentage = newRecord.Percentage
                            });
                        }
                    }

                    // Update pass: the first existing row with the same key takes the downloaded
                    // Percentage when it differs. The change is made on the loaded entity itself
                    // and has no separate queue, so it relies on the SaveChangesAsync call below,
                    // which preview mode skips.
                    foreach (var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPercentages)
                    {
                        findDownloadedRuleSet = saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);
                        findRuleSet = findDownloadedRuleSet != null ? existingRuleSets.FirstOrDefault(x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version) : null;
                        findExistingPayoffPercents = existingRuleSetPayoffPercents.FirstOrDefault(x => findRuleSet!=null &&
                                                                                                       x.RuleSetId == findRuleSet.RuleSetId
                                                                                                       && x.EventId == newRecord.EventId
                                                                                                       && x.NumberPlaces == newRecord.NumberPlaces
                                                                                                       && x.ActualPlace == newRecord.ActualPlace);
                        if (findExistingPayoffPercents != null)
                        {
                            if (findExistingPayoffPercents.Percentage != newRecord.Percentage)
                            {
                                findExistingPayoffPercents.Percentage = newRecord.Percentage;

                                // Ids are added once and only when positive, so several downloaded
                                // rows that hit the same existing row count as one update.
                                if (findExistingPayoffPercents.RuleSetPayoffPercentageId > 0 && actualUpdatedRuleSetPayoffPercentsIDs.Contains(findExistingPayoffPercents.RuleSetPayoffPercentageId) == false)
                                {
                                    actualUpdatedRuleSetPayoffPercentsIDs.Add(findExistingPayoffPercents.RuleSetPayoffPercentageId);
                                }
                            }
                        }

                        // Matched ids are kept distinct too, so each existing row counts at most
                        // once toward Unchanged.
                        if (findExistingPayoffPercents != null && findExistingPayoffPercents.RuleSetPayoffPercentageId > 0 && findExistingRuleSetPayoffPercentsIDs.Contains(findExistingPayoffPercents.RuleSetPayoffPercentageId) == false)
                        {
                            findExistingRuleSetPayoffPercentsIDs.Add(findExistingPayoffPercents.RuleSetPayoffPercentageId);
                        }
                    }

                    if (saveOperationArgs.PreviewOnly == false)
                    {
                        // Adds and removes are only queued on the unit of work here.
                        // SaveChangesAsync then commits them together with the in-place Percentage
                        // changes.
                        if (addRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetPayoffPercentages.AddRange(addRecords);
                        }

                        if (removeRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetPayoffPercentages.RemoveRange(removeRecords);
                        }
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // The summary is filled in preview mode as well, so a preview reports the
                    // counts a real save would produce.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.PreviewOnly = saveOperationArgs.PreviewOnly;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.New = addRecords.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.Updated = actualUpdatedRuleSetPayoffPercentsIDs.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.Deleted = removeRecords.Count;
                    // Unchanged is the number of matched ids that were not updated. With matched
                    // {10, 11, 12} and updated {11}, it is 2.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPercentages.Unchanged = findExistingRuleSetPayoffPercentsIDs.Count(x=> actualUpdatedRuleSetPayoffPercentsIDs.Contains(x) == false);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the step, and CreateError records it against
                // ExistingRodeo.RodeoId with this prefix. The summary counts are not written if
                // the failure comes before them.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Ruleset Payoff Percentages:");
            }

            return Response;
        }
    }
}
