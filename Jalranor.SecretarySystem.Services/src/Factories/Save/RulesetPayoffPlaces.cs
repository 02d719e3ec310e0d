/*
 * Syncs the local payoff-places rows with a downloaded rodeo's rows. Local and downloaded rule
 * sets are matched on RuleSetType and Version, not on RuleSetId. A row is identified by rule set,
 * EventId, LowerGo, UpperGo, LowerMoney, UpperMoney and HasFinals, and NumberPlaces is the only
 * value that gets updated. One pass collects rows to remove, one collects rows to add, and one
 * changes NumberPlaces on matched rows. The unit of work is written only outside preview mode, and
 * New, Updated, Deleted and Unchanged counts go to the download summary in both modes.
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
    /// Save step with Order 4, one below RulesetPayoffPercentages. It reports into
    /// DownloadSummary.RuleSetPayoffPlaces.
    /// </summary>
    public class RulesetPayoffPlaces : SaveItemBase, ISaveItem
    {
        public RulesetPayoffPlaces(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        public string Description => "Save RuleSet PayoffPlaces";

        public int Order => 4;
        /// <summary>
        /// Work happens only if the token is not already cancelled and the download holds at least
        /// one payoff-places row. Otherwise Response comes back with no summary change.
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Handle Rulesets Payoff Places
                if (token.IsCancellationRequested == false && saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPlaces != null && saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPlaces.Count > 0)
                {
                    RuleSetPayoffPlaces findExistingPayoffPlaces;

                    Data.Local.Entity.RuleSet findRuleSet;
                    ScoreService.Entity.RuleSet findDownloadedRuleSet;

                    // AsNoTrackingIf(PreviewOnly) is used for both loads. All matching below is
                    // done with LINQ over these in-memory lists.
                    var existingRuleSetPayoffPlaces = UnitOfWork.RuleSetPayoffPlaces.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    var addRecords = new List<RuleSetPayoffPlaces>();
                    var removeRecords = new List<RuleSetPayoffPlaces>();
                    var existingRuleSets = UnitOfWork.RuleSets.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    // Positive ids of existing rows matched during the update pass. This list
                    // feeds the Unchanged count.
                    var findExistsingRuleSetPayoffPlacesIDs = new List<int>();
                    var actualUpdatedRuleSetPayoffPlacesIDs = new List<int>();

                    // A local row is removed when its rule set pairs with a downloaded rule set of
                    // equal type and version, yet no downloaded row under that downloaded id has
                    // the same EventId, go range, money range and HasFinals. Rows of unpaired rule
                    // sets are left alone.
                    foreach (var currentRecord in existingRuleSetPayoffPlaces)
                    {
                        findRuleSet = existingRuleSets.FirstOrDefault(x => x.RuleSetId == currentRecord.RuleSetId);
                        findDownloadedRuleSet = findRuleSet != null ? saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetType == findRuleSet.RuleSetType && x.Version == findRuleSet.Version) : null;

                        // NumberPlaces is not part of this comparison, so a row whose place count
                        // changed is kept here and updated later.
                        if (findDownloadedRuleSet != null 
                            && saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPlaces.Any(x=>x.RuleSetId == findDownloadedRuleSet.RuleSetId
                                                                                            && x.EventId == currentRecord.EventId 
                                                                                            && x.LowerGo == currentRecord.LowerGo   
                                                                                            && x.UpperGo == currentRecord.UpperGo
                                                                                            && x.LowerMoney == currentRecord.LowerMoney
                                                                                            && x.UpperMoney == currentRecord.UpperMoney
                                                                                            && x.HasFinals == currentRecord.HasFinals) == false)
                        { 
                            removeRecords.Add(currentRecord);
                        }
                    }

                    // A downloaded row becomes a new local row only if its rule set maps to a
                    // local one and no existing local row shares its full key. For example,
                    // downloaded rule set 31 (type A, version 2) maps to local rule set 7, and the
                    // new row is stored under RuleSetId 7.
                    foreach (var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPlaces.ToList())
                    {
                        findDownloadedRuleSet = saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);
                        findRuleSet = findDownloadedRuleSet != null ? existingRuleSets.FirstOrDefault(x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version) : null;

                        if (existingRuleSetPayoffPlaces.Any(x => findRuleSet != null
                                                                 && x.RuleSetId == findRuleSet.RuleSetId
                                                                 && x.EventId == newRecord.EventId
                                                                 && x.LowerGo == newRecord.LowerGo
                                                                 && x.UpperGo == newRecord.UpperGo
                                                                 && x.LowerMoney == newRecord.LowerMoney
                                                                 && x.UpperMoney == newRecord.UpperMoney
                                                                 && x.HasFinals == newRecord.HasFinals) == false &&
                            findRuleSet != null)
                        {
                            // RuleSetPayoffPlacesId is 0 and RuleSetId is the local id.
                            // NumberPlaces is copied along with the key fields.
                            addRecords.Add(new RuleSetPayoffPlaces
                            {
                                RuleSetPayoffPlacesId = 0,
                                RuleSetId = findRuleSet.RuleSetId,
                                EventId = newRecord.EventId,
                                LowerGo = newRecord.LowerGo,
                                UpperGo = newRecord.UpperGo,
                                LowerMoney = newRecord.LowerMoney,
                                UpperMoney = newRecord.UpperMoney,
                                HasFinals = newRecord.HasFinals,
                                NumberPlaces = newRecord.NumberPlaces
                            });
                        }
                    }

                    // For each downloaded row, the first existing row with the same key gets the
                    // downloaded NumberPlaces if it differs. The change is applied directly to the
                    // loaded entity, so it is saved only through the SaveChangesAsync call below.
                    foreach (var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSetPayoffPlaces.ToList())
                    {
                        findDownloadedRuleSet = saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);
                        findRuleSet = findDownloadedRuleSet != null ? existingRuleSets.FirstOrDefault(x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version) : null;
                        findExistingPayoffPlaces = existingRuleSetPayoffPlaces.FirstOrDefault(x => findRuleSet != null 
                                                                                                   && x.RuleSetId == findRuleSet.RuleSetId
                                                                                                   && x.EventId == newRecord.EventId
                                                                                                   && x.LowerGo == newRecord.LowerGo
                                                                                                   && x.UpperGo == newRecord.UpperGo
                                                                                                   && x.LowerMoney == newRecord.LowerMoney
                                                                                                   && x.UpperMoney == newRecord.UpperMoney
                                                                                                   && x.HasFinals == newRecord.HasFinals);
                        if (findExistingPayoffPlaces != null)
                        {
                            if (findExistingPayoffPlaces.NumberPlaces != newRecord.NumberPlaces)
                            {
                                findExistingPayoffPlaces.NumberPlaces = newRecord.NumberPlaces;

                                // A positive id is recorded once, however many downloaded rows
                                // update the same row.
                                if (findExistingPayoffPlaces.RuleSetPayoffPlacesId > 0 && actualUpdatedRuleSetPayoffPlacesIDs.Contains(findExistingPayoffPlaces.RuleSetPayoffPlacesId) == false)
                                {
                                    actualUpdatedRuleSetPayoffPlacesIDs.Add(findExistingPayoffPlaces.RuleSetPayoffPlacesId);
                                }
                            }
                        }
                        // The positive id of a matched row is appended every time it is matched,
                        // with no check for an existing entry. Unchanged below counts entries of
                        // this list.
                        if (findExistingPayoffPlaces != null && findExistingPayoffPlaces.RuleSetPayoffPlacesId > 0)
                        {
                            findExistsingRuleSetPayoffPlacesIDs.Add(findExistingPayoffPlaces.RuleSetPayoffPlacesId);
                        }
                    }

                    // Preview mode skips AddRange, RemoveRange and SaveChangesAsync. One
                    // SaveChangesAsync call commits adds, removes and in-place NumberPlaces
                    // changes together.
                    if (saveOperationArgs.PreviewOnly == false)
                    {
                        if (addRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetPayoffPlaces.AddRange(addRecords);
                        }

                        if (removeRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetPayoffPlaces.RemoveRange(removeRecords);
                        }
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // The counts come from the lists built above, so preview and real runs report
                    // the same numbers.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.PreviewOnly = saveOperationArgs.PreviewOnly;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.New = addRecords.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.Updated = actualUpdatedRuleSetPayoffPlacesIDs.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.Deleted = removeRecords.Count;
                    // Unchanged counts the matched entries whose id is not in the updated list.
                    // For example, matched {20, 21} with updated {21} gives 1.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffPlaces.Unchanged = findExistsingRuleSetPayoffPlacesIDs.Count(x=> actualUpdatedRuleSetPayoffPlacesIDs.Contains(x) == false);
                }
            }
            catch (Exception ex)
            {
                // Errors are caught rather than rethrown. CreateError logs them with
                // ExistingRodeo.RodeoId, and the method still returns Response.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Ruleset Payoff Places:");
            }

            return Response;
        }
    }
}
