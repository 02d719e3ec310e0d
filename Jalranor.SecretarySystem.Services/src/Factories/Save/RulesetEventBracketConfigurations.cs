/*
 * Mirrors the downloaded rule set event bracket configurations into the local store, where each
 * row is keyed by rule set and EventId. Local and downloaded rule sets carry different ids, so
 * every comparison maps one to the other through matching RuleSetType and Version. Save makes
 * three passes over in-memory lists: it picks local rows to delete, downloaded rows to insert, and
 * matched rows whose bracket fields changed. It then applies the adds and removes and saves the
 * unit of work, unless the run is preview only. Whenever there is data to process it fills the
 * download summary counts, and any exception goes to CreateError instead of being thrown.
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
    /// One save step built on SaveItemBase, which supplies the UnitOfWork, Response and CreateError
    /// used below.
    /// </summary>
    public class RulesetEventBracketConfigurations : SaveItemBase, ISaveItem
    {
        // =========================================================
        //
        // Public Constructor
        //
        // =========================================================
        public RulesetEventBracketConfigurations(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }


        // =========================================================
        //
        // ISaveItem Properties
        //
        // =========================================================
        public string Description
        {
            get { return "Save RuleSet EventBracketConfigurations"; }
        }

        public int Order
        {
            get { return 6; } // Save after Rulesets and PayoffMaster
        }


        // =========================================================
        //
        // ISaveItem Save
        //
        // =========================================================
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            // Failures in any pass or in the save are caught below and passed to CreateError,
            // after which Response is still returned.
            try
            {
                // A cancelled token, a null list or an empty list skips all work and leaves the
                // summary untouched, so an empty download never deletes local rows.
                if (!token.IsCancellationRequested &&
                    saveOperationArgs.DownloadedRodeoData.RuleSetEventBracketConfigurations != null &&
                    saveOperationArgs.DownloadedRodeoData.RuleSetEventBracketConfigurations.Count > 0)
                {
                    // ==================================================
                    // Fetch what we have; in preview mode don't track
                    // these entities, since we are going to change
                    // some of them without saving anything
                    // ==================================================
                    var findExistingReocrds =
                        UnitOfWork.RuleSetEventBracketConfigurations.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();


                    // ==================================================
                    // Create transactional lists
                    // ==================================================
                    List<RuleSetEventBracketConfiguration> addRecords =
                        new List<RuleSetEventBracketConfiguration>();
                    // Nothing reaches the repository until all passes finish; these lists only
                    // collect rows, and in preview mode they are used just for the counts.
                    List<RuleSetEventBracketConfiguration> removeRecords =
                        new List<RuleSetEventBracketConfiguration>();


                    // ==================================================
                    // Fetch the existing rule sets for comparisons
                    // ==================================================
                    List<RuleSet> findExistingRuleSets =
                        UnitOfWork.RuleSets.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                    // ==================================================
                    // Keep track so we only count unique records
                    // ==================================================
                    List<int> findExistingEventBracketConfigIds = new List<int>();
                    // findExistingEventBracketConfigIds gathers each matched local id once, and
                    // actualUpdatedEventBracketConfigIds gains an id each time a downloaded row
                    // changes that record, so Unchanged can be derived from the two.
                    List<int> actualUpdatedEventBracketConfigIds = new List<int>();

                    // ==================================================
                    // Determine which ones to delete since there
                    // are no exact matches on the server
                    // ==================================================
                    foreach (
                        RuleSetEventBracketConfiguration currentRecord in findExistingReocrds)
                    {
                        // The local record's rule set is resolved locally first, because only its
                        // RuleSetType and Version can be compared with the server side.
                        RuleSet findRuleSet = findExistingRuleSets.FirstOrDefault(x => x.RuleSetId == currentRecord.RuleSetId);

                        // The server counterpart is the downloaded rule set with the same
                        // RuleSetType and Version; a local rule set with no counterpart gives null
                        // here.
                        ScoreService.Entity.RuleSet findDownloadedRuleSet =
                            findRuleSet == null
                            ? null
                            : saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(
                                x => x.RuleSetType == findRuleSet.RuleSetType && x.Version == findRuleSet.Version);

                        // A record is removed only when its rule set exists on both sides and the
                        // download has no configuration for that server rule set with the same
                        // EventId. Example: a local record with RuleSetId 12 and EventId 4, whose
                        // rule set matches downloaded rule set 40 by type and version, is queued
                        // when no downloaded row has RuleSetId 40 and EventId 4. Records whose
                        // rule set is absent from the download are kept.
                        if (findDownloadedRuleSet != null && !saveOperationArgs.DownloadedRodeoData.RuleSetEventBracketConfigurations.Any(
                                x => x.RuleSetId == findDownloadedRuleSet.RuleSetId && x.EventId == currentRecord.EventId))
                        {
                            removeRecords.Add(currentRecord);
                        }
                    }

                    // ==================================================
                    // Determine if we are adding
                    // ==================================================
                    foreach (ScoreService.Entity.RuleSetEventBracketConfiguration newRecord in
                        saveOperationArgs.DownloadedRodeoData.RuleSetEventBracketConfigurations)
                    {
                        // The add pass maps the other way: from the downloaded row to its
                        // downloaded rule set by id, then to the local rule set by RuleSetType and
                        // Version.
                        ScoreService.Entity.RuleSet findDownloadedRuleSet =
                            saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);

                        RuleSet findRuleSet =
                            findDownloadedRuleSet == null ? null :
                            findExistingRuleSets.FirstOrDefault(
                                x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version);


                        // Because of both findRuleSet checks, a configuration whose rule set is
                        // missing from the download, or has no local counterpart, is never
                        // inserted. Otherwise it is queued when no local record has that local
                        // RuleSetId and EventId, with id 0 and the local RuleSetId. Two downloaded
                        // rows with the same rule set and event that are both absent locally each
                        // queue an insert.
                        if (!findExistingReocrds.Any(
                                x => findRuleSet != null && x.RuleSetId == findRuleSet.RuleSetId && x.EventId == newRecord.EventId)
                            &&  findRuleSet != null)
                        {
                            // Does not exist, needs insert, but don't save yet
                            addRecords.Add(
                                new RuleSetEventBracketConfiguration
                                {
                                    RuleSetEventBracketConfigurationId = 0,
                                    RuleSetId = findRuleSet.RuleSetId,
                                    EventId = newRecord.EventId,
                                    UseBrackets = newRecord.UseBrackets,
                                    LongGoBrackets = newRecord.LongGoBrackets,
                                    SemiBrackets = newRecord.SemiBrackets,
                                    FinalsBrackets = newRecord.FinalsBrackets,
                                    LongGoAdvanceType = newRecord.LongGoAdvanceType,
                                    LongGoAdvanceTopN = newRecord.LongGoAdvanceTopN,
                                    LongGoAdvanceValue = newRecord.LongGoAdvanceValue,
                                    SemiAdvanceType = newRecord.SemiAdvanceType,
                                    SemiAdvanceTopN = newRecord.SemiAdvanceTopN,
                                    SemiAdvanceValue = newRecord.SemiAdvanceValue
                                });
                        }
                    }

                    // ==================================================
                    // Determine if we are updating
                    // ==================================================
                    foreach (ScoreService.Entity.RuleSetEventBracketConfiguration newRecord in
                        saveOperationArgs.DownloadedRodeoData.RuleSetEventBracketConfigurations)
                    {
                        // This repeats the add pass's mapping, so both passes agree on which local
                        // record a downloaded row matches.
                        ScoreService.Entity.RuleSet findDownloadedRuleSet =
                            saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault(x => x.RuleSetId == newRecord.RuleSetId);

                        RuleSet findRuleSet = 
                            findDownloadedRuleSet == null ? null :
                            findExistingRuleSets.FirstOrDefault(
                                x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version);


                        // The key is the local RuleSetId plus EventId, and the first matching
                        // local record is taken if several share it; rows just queued for insert
                        // are not searched.
                        RuleSetEventBracketConfiguration actualExistingRecord =
                            findExistingReocrds.FirstOrDefault(
                                x => findRuleSet != null && x.RuleSetId == findRuleSet.RuleSetId && x.EventId == newRecord.EventId);


                        if (actualExistingRecord != null)
                        {
                            // All ten bracket and advance fields are compared, and the record is
                            // edited only when at least one differs, so identical rows end up
                            // counted as unchanged.
                            if (actualExistingRecord.UseBrackets != newRecord.UseBrackets ||
                                actualExistingRecord.LongGoBrackets != newRecord.LongGoBrackets ||
                                actualExistingRecord.SemiBrackets != newRecord.SemiBrackets ||
                                actualExistingRecord.FinalsBrackets != newRecord.FinalsBrackets ||
                                actualExistingRecord.LongGoAdvanceType != newRecord.LongGoAdvanceType ||
                                actualExistingRecord.LongGoAdvanceTopN != newRecord.LongGoAdvanceTopN ||
                                actualExistingRecord.LongGoAdvanceValue != newRecord.LongGoAdvanceValue ||
                                actualExistingRecord.SemiAdvanceType != newRecord.SemiAdvanceType ||
                                actualExistingRecord.SemiAdvanceTopN != newRecord.SemiAdvanceTopN ||
                                actualExistingRecord.SemiAdvanceValue != newRecord.SemiAdvanceValue)
                            {
                                // Update actual record
                                actualExistingRecord.UseBrackets = newRecord.UseBrackets;
                                actualExistingRecord.LongGoBrackets = newRecord.LongGoBrackets;
                                actualExistingRecord.SemiBrackets = newRecord.SemiBrackets;
                                actualExistingRecord.FinalsBrackets = newRecord.FinalsBrackets;
                                actualExistingRecord.LongGoAdvanceType = newRecord.LongGoAdvanceType;
                                actualExistingRecord.LongGoAdvanceTopN = newRecord.LongGoAdvanceTopN;
                                actualExistingRecord.LongGoAdvanceValue = newRecord.LongGoAdvanceValue;
                                actualExistingRecord.SemiAdvanceType = newRecord.SemiAdvanceType;
                                actualExistingRecord.SemiAdvanceTopN = newRecord.SemiAdvanceTopN;
                                actualExistingRecord.SemiAdvanceValue = newRecord.SemiAdvanceValue;

                                // The id is appended without a duplicate check, so a record
                                // changed by two downloaded rows counts twice in Updated.
                                actualUpdatedEventBracketConfigIds.Add(actualExistingRecord.RuleSetEventBracketConfigurationId);
                            }
                        }

                        // Each matched record with a positive id is recorded once, whether it
                        // changed or not, and Unchanged is derived from this list.
                        if (actualExistingRecord != null && actualExistingRecord.RuleSetEventBracketConfigurationId > 0 &&
                            !findExistingEventBracketConfigIds.Contains(actualExistingRecord.RuleSetEventBracketConfigurationId))
                        {
                            findExistingEventBracketConfigIds.Add(actualExistingRecord.RuleSetEventBracketConfigurationId);
                        }
                    }


                    // Preview mode writes nothing. Updates are never handed to the repository
                    // explicitly, so they reach the store only through the unit of work tracking
                    // the loaded entities when SaveChangesAsync runs.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        // Add records
                        if (addRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetEventBracketConfigurations.AddRange(addRecords);
                        }

                        // Remove records
                        if (removeRecords.Count > 0)
                        {
                            UnitOfWork.RuleSetEventBracketConfigurations.RemoveRange(removeRecords);
                        }

                        // One save commits the inserts, removals and in-place field edits
                        // together, and it runs even when no change was found.
                        await UnitOfWork.SaveChangesAsync();
                    }


                    // ==================================================
                    // Output results
                    // ==================================================
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.PreviewOnly = saveOperationArgs.PreviewOnly;
                    // The counts are filled the same way in preview and real runs, so a preview
                    // reports the changes without saving them.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.New = addRecords.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.Updated = actualUpdatedEventBracketConfigIds.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.Deleted = removeRecords.Count;
                    // Unchanged counts the matched ids that are not in the updated list. Example:
                    // matched ids 5, 7 and 9 with only 7 updated give Unchanged 2.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetEventBracketConfigurations.Unchanged =
                        findExistingEventBracketConfigIds.Count(x => !actualUpdatedEventBracketConfigIds.Contains(x));
                }
            }
            catch (Exception err)
            {
                // The error is tagged with the existing rodeo's id, and an exception raised before
                // the summary block leaves these counts unset.
                CreateError(err, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Event Bracket Configurations:");
            }

            // Response comes from SaveItemBase and is returned on both the success and the error
            // path.
            return Response;
        }
    }
}
