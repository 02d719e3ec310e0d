/*
 * Mirrors the downloaded rule set payoff masters into the local store, where a row is identified
 * by rule set, EventId, Finals and GoCount. Local and downloaded rule sets are matched through
 * RuleSetType and Version because their ids differ. Save builds removal and insert queues and
 * edits the PayoffMultiplier and PayoffDivider of matched rows in place. It then applies the
 * queues and saves the unit of work unless the run is preview only. It reports New, Updated,
 * Deleted and Unchanged counts in the download summary and routes exceptions to CreateError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// One save step; UnitOfWork, Response and CreateError come from SaveItemBase.
    /// </summary>
    public class RulesetPayoffMaster : SaveItemBase, ISaveItem
    {
        // =========================================================
        //
        // Public Constructor
        //
        // =========================================================
        public RulesetPayoffMaster(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }


        // =========================================================
        //
        // ISaveItem Properties
        //
        // =========================================================
        public string Description
        {
            get { return "Save RuleSet PayoffMaster"; }
        }

        public int Order
        {
            // The bracket configuration step uses Order 6 and names this step as one it follows,
            // so the two values must keep that relation.
            get { return 3; } // Save after Rulesets
        }


        // =========================================================
        //
        // ISaveItem Save
        //
        // =========================================================
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            // The try covers every pass and the save, so a failure ends in CreateError and the
            // method still returns Response.
            try
            {
                // A cancelled token or no downloaded payoff masters means no work at all: local
                // rows are not deleted and the summary stays as it was.
                if (!token.IsCancellationRequested &&
                    saveOperationArgs.DownloadedRodeoData.RuleSetPayoffMasters != null &&
                    saveOperationArgs.DownloadedRodeoData.RuleSetPayoffMasters.Count > 0)
                {
                    // ==================================================
                    // Fetch all; in preview mode don't track these
                    // entities, since we are going to change some of
                    // them without saving anything, but still produce
                    // a summary report to the user for validation
                    // ==================================================
                    var findExistingPayoffMasters =
                        UnitOfWork.RuleSetPayoffMasters.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    // ==================================================
                    // Create transactional lists
                    // ==================================================
                    List<RuleSetPayoffMaster> addRecords =
                        new List<RuleSetPayoffMaster>();
                    // Queued rows are applied only after all passes, so the add and update passes
                    // still see the full local list, including rows queued for removal.
                    List<RuleSetPayoffMaster> removeRecords =
                        new List<RuleSetPayoffMaster>();


                    // ==================================================
                    // Fetch the existing rule sets for comparisons
                    // ==================================================
                    List<RuleSet> findExistingRuleSets =
                        UnitOfWork.RuleSets.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    // ==================================================
                    // Keep track so we only count unique records
                    // ==================================================
                    List<int> findExistingPayoffMasterIds = new List<int>();
                    // actualUpdatedPayoffMasterIds holds each changed id once, while
                    // findExistingPayoffMasterIds gets an entry for every downloaded row that
                    // matches a local record, with no duplicate check.
                    List<int> actualUpdatedPayoffMasterIds = new List<int>();


                    // ==================================================
                    // Determine which ones to delete since there
                    // are no exact matches on the server
                    // ==================================================

                    // If the server has records that the client does not,
                    // this keeps the two record sets in synch
                    if (findExistingPayoffMasters.Count > 0)
                    {
                        // Each local row is checked against the download; the guard above skips
                        // this pass when the local table is empty.
                        foreach (
                            RuleSetPayoffMaster currentRecord in findExistingPayoffMasters)
                        {
                            // The local rule set supplies the RuleSetType and Version needed to
                            // find the server rule set, since the ids are not shared.
                            RuleSet findRuleSet =
                                findExistingRuleSets.FirstOrDefault(x => x.RuleSetId == currentRecord.RuleSetId);

                            ScoreService.Entity.RuleSet findDownloadedRuleSet =
                                findRuleSet == null
                                    ? null
                                    : saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(
                                        x => x.RuleSetType == findRuleSet.RuleSetType && x.Version == findRuleSet.Version);

                            // Removal requires a server counterpart rule set and no downloaded row
                            // with its id and the same EventId, Finals and GoCount. Example: a
                            // local row with GoCount 2 is removed when the download for that rule
                            // set and event has only GoCount 1. Rows whose rule set is missing
                            // from the download stay.
                            if (findDownloadedRuleSet != null && !saveOperationArgs.DownloadedRodeoData.RuleSetPayoffMasters.Any(
                                x => x.RuleSetId == findDownloadedRuleSet.RuleSetId &&
                                    x.EventId == currentRecord.EventId && x.Finals == currentRecord.Finals &&
                                    x.GoCount == currentRecord.GoCount))
                            {
                                removeRecords.Add(currentRecord);
                            }
                        }
                    }


                    // ==================================================
                    // Determine if we are adding
                    // ==================================================
                    foreach (ScoreService.Entity.RuleSetPayoffMaster newRecord in
                        saveOperationArgs.DownloadedRodeoData.RuleSetPayoffMasters)
                    {
                        // Adds map from the downloaded row's RuleSetId to the downloaded rule set,
                        // then by RuleSetType and Version to the local rule set.
                        ScoreService.Entity.RuleSet findDownloadedRuleSet =
                            saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);

                        RuleSet findRuleSet =
                            findDownloadedRuleSet == null ? null :
                            findExistingRuleSets.FirstOrDefault(
                                x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version);


                        // An insert is queued only when the local counterpart rule set exists and
                        // no local row shares its RuleSetId, EventId, Finals and GoCount. The new
                        // row gets id 0 and the local RuleSetId, and copies both payoff factors
                        // from the download.
                        if (!findExistingPayoffMasters.Any(
                                x => findRuleSet != null && x.RuleSetId == findRuleSet.RuleSetId &&
                                    x.EventId == newRecord.EventId && x.Finals == newRecord.Finals && x.GoCount == newRecord.GoCount) &&
                                findRuleSet != null)
                        {
                            // Does not exist, needs insert, but don't save yet
                            addRecords.Add(
                                new RuleSetPayoffMaster()
                                {
                                    RuleSetPayoffMasterId = 0,
                                    RuleSetId = findRuleSet.RuleSetId,
                                    EventId = newRecord.EventId,
                                    Finals = newRecord.Finals,
                                    GoCount = newRecord.GoCount,
                                    PayoffDivider = newRecord.PayoffDivider,
                                    PayoffMultiplier = newRecord.PayoffMultiplier
                                });
                        }
                    }

                    // ==================================================
                    // Determine if we are updating
                    // ==================================================
                    foreach (ScoreService.Entity.RuleSetPayoffMaster newRecord in
                        saveOperationArgs.DownloadedRodeoData.RuleSetPayoffMasters)
                    {
                        // This repeats the add pass's mapping, so both passes agree on which local
                        // row a downloaded row matches.
                        ScoreService.Entity.RuleSet findDownloadedRuleSet =
                            saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);

                        RuleSet findRuleSet =
                            findDownloadedRuleSet == null ? null :
                            findExistingRuleSets.FirstOrDefault(
                                x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version);


                        // Rows just queued for insert are not in findExistingPayoffMasters, so
                        // they are never counted as updated or unchanged.
                        RuleSetPayoffMaster actualExistingRecord =
                            findExistingPayoffMasters.FirstOrDefault(
                                x => findRuleSet != null && x.RuleSetId == findRuleSet.RuleSetId &&
                                    x.EventId == newRecord.EventId && x.Finals == newRecord.Finals && x.GoCount == newRecord.GoCount);

                        if (actualExistingRecord != null)
                        {
                            // Only the two payoff factors can change; a difference in either one
                            // overwrites both on the loaded entity.
                            if (actualExistingRecord.PayoffMultiplier != newRecord.PayoffMultiplier ||
                                actualExistingRecord.PayoffDivider != newRecord.PayoffDivider)
                            {
                                // Update actual record
                                actualExistingRecord.PayoffMultiplier = newRecord.PayoffMultiplier;
                                actualExistingRecord.PayoffDivider = newRecord.PayoffDivider;

                                // Ids of zero or below are not counted, and the Contains check
                                // keeps a row changed by several downloaded rows at a single
                                // Updated entry.
                                if (actualExistingRecord.RuleSetPayoffMasterId > 0 &&
                                    !actualUpdatedPayoffMasterIds.Contains(actualExistingRecord.RuleSetPayoffMasterId))
                                {
                                    actualUpdatedPayoffMasterIds.Add(actualExistingRecord.RuleSetPayoffMasterId);
                                }
                            }
                        }

                        // Every matched row with a positive id is recorded here, whether it
                        // changed or not, so Unchanged can be derived below.
                        if (actualExistingRecord != null && actualExistingRecord.RuleSetPayoffMasterId > 0)
                        {
                            findExistingPayoffMasterIds.Add(actualExistingRecord.RuleSetPayoffMasterId);
                        }
                    }


                    // Preview mode writes nothing. The in-place factor edits reach the store only
                    // through the unit of work's tracking of the loaded entities, which the
                    // untracked preview loads lack.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        // Add records
                        if (addRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetPayoffMasters.AddRange(addRecords);
                        }

                        // Remove records
                        if (removeRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetPayoffMasters.RemoveRange(removeRecords);
                        }

                        // A single SaveChangesAsync commits the inserts, removals and edited
                        // factors together.
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // ==================================================
                    // Output results
                    // ==================================================
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.PreviewOnly = saveOperationArgs.PreviewOnly;
                    // Counts are reported in preview mode as well, so the user sees the pending
                    // changes without anything being saved.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.New = addRecords.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.Updated = actualUpdatedPayoffMasterIds.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.Deleted = removeRecords.Count;
                    // Unchanged counts the matched entries that are not in the updated set.
                    // Example: matched ids 3, 4 and 8 with 4 updated give 2, and an id listed
                    // twice in the matched list is counted twice.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetPayoffMasters.Unchanged =
                        findExistingPayoffMasterIds.Count(x => !actualUpdatedPayoffMasterIds.Contains(x));
                }
            }
            catch (Exception err)
            {
                // The error is tagged with the existing rodeo's id, and an exception raised before
                // the summary block leaves the counts unset.
                CreateError(err, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Payoff Master:");
            }

            // Response, from SaveItemBase, is returned on both the success and the error path.
            return Response;
        }
    }
}
