/*
 * Syncs the local fee adjustment configurations with the downloaded ones. Rows are matched by ID.
 * A local row is removed when no download has its ID with a RulesetRule that agrees. A download
 * that differs from its local row in any field is saved as a fresh row with the same ID, and the
 * old row is removed. Nothing runs if cancellation was requested or the downloaded list is null or
 * empty. The class reports an Order of 1 through ISaveItem.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class ReferenceDataSaveItem : SaveItemBase, ISaveItem
    {
        public ReferenceDataSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork) { }

        public string Description => "Save Reference Data";

        public int Order => 1;

        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                List<int> actualUpdatedFeeAdjustmentConfigIDs = new List<int>();

                List<int> findExistingFeeAdjustmentConfigIDs = new List<int>();

                // When this check fails, no rows are loaded, removed or added, and the fee
                // adjustment summary is left as it was.
                if (!token.IsCancellationRequested
                    && saveOperationArgs.DownloadedRodeoData.FeeAdjustmentConfigurations != null
                    && saveOperationArgs.DownloadedRodeoData.FeeAdjustmentConfigurations.Count > 0)
                {
                    // Loads every local fee adjustment row, not only those for the current rodeo,
                    // so any row whose ID is absent from the download is queued for removal.
                    var feeAdjustmentConfigs = UnitOfWork.FeeAdjustmentConfigurations.AsNoTrackingIf(
                        saveOperationArgs.PreviewOnly)
                        .ToList();

                    List<FeeAdjustmentConfiguration> addRecords = new List<FeeAdjustmentConfiguration>();
                    List<FeeAdjustmentConfiguration> removeRecords = new List<FeeAdjustmentConfiguration>();

                    foreach (var d in feeAdjustmentConfigs)
                    {
                        // A local row is kept only when a download has the same ID and the parent
                        // it has set gives the same RulesetRule as the row.
                        if (!saveOperationArgs.DownloadedRodeoData.FeeAdjustmentConfigurations.Any(
                            x => x.FeeAdjustmentConfigurationId == d.FeeAdjustmentConfigurationId
                            && d.RulesetRule == (x.ParentRuleset != null ? 1
                                : x.ParentEvent != null ? 2
                                : x.ParentEventType != null ? 5 : d.RulesetRule)))
                        {
                            removeRecords.Add(d);
                        }
                    }

                    foreach (var a in saveOperationArgs.DownloadedRodeoData.FeeAdjustmentConfigurations)
                    {
                        // Each download becomes a new detached entity; it is kept only if no local
                        // row holds identical values.
                        var feeAdjustment = new FeeAdjustmentConfiguration() { FeeAdjustmentConfigurationId = a.FeeAdjustmentConfigurationId };

                        // With no parent set, RulesetRule is left at the new entity's default
                        // value.
                        if (a.ParentRuleset != null)
                        {
                            // ruleset fee
                            feeAdjustment.RulesetRule = 1;
                        }
                        else if (a.ParentEvent != null)
                        {
                            // event fee
                            feeAdjustment.RulesetRule = 2;
                        }
                        else if (a.ParentEventType != null)
                        {
                            // event type fee
                            feeAdjustment.RulesetRule = 5;
                        }

                        feeAdjustment.ParentRulesetItemId = a.ParentRulesetItemId;
                        feeAdjustment.RelateToOwnerEvent = a.RelateToEvent;
                        feeAdjustment.RelatedEventTypeId = a.RelatedEventTypeId;
                        feeAdjustment.RelatedEventId = a.RelatedEventId;
                        feeAdjustment.RelatedEventRuleId = a.RelatedEventRuleId;
                        feeAdjustment.AlwaysApply = a.AlwaysApply;
                        feeAdjustment.AdjustmentAmount = a.AdjustmentAmount;
                        feeAdjustment.RelateToRulesetFee = a.RelateToRulesetFee;

                        // A download that differs from its local row in any field is added again
                        // with the same ID, and the old row with that ID is removed.
                        if (!feeAdjustmentConfigs.Any(
                            x => x.FeeAdjustmentConfigurationId == feeAdjustment.FeeAdjustmentConfigurationId
                            && x.RulesetRule == feeAdjustment.RulesetRule
                            && x.ParentRulesetItemId == feeAdjustment.ParentRulesetItemId
                            && x.RelateToOwnerEvent == feeAdjustment.RelateToOwnerEvent
                            && x.RelatedEventTypeId == feeAdjustment.RelatedEventTypeId
                            && x.RelatedEventId == feeAdjustment.RelatedEventId
                            && x.RelatedEventRuleId == feeAdjustment.RelatedEventRuleId
                            && x.AlwaysApply == feeAdjustment.AlwaysApply
                            && x.AdjustmentAmount == feeAdjustment.AdjustmentAmount
                            && x.RelateToRulesetFee == feeAdjustment.RelateToRulesetFee))
                        {
                            addRecords.Add(feeAdjustment);
                            // Example: local row 12 has RulesetRule 1, and the download for 12
                            // sets ParentEvent, which gives 2. The first pass already queued row
                            // 12 for removal, so the Contains check stops it from being listed
                            // twice. New and Deleted then each count 1.
                            removeRecords.AddRange(feeAdjustmentConfigs.Where(
                                x => x.FeeAdjustmentConfigurationId == feeAdjustment.FeeAdjustmentConfigurationId
                                && !removeRecords.Contains(x)).ToList());
                        }
                    }

                    // if something was deleted, changed, or added
                    // commit the changes
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        // RemoveRange is called before AddRange, and both are saved in one
                        // SaveChangesAsync call.
                        if (removeRecords.Count > 0)
                        {
                            UnitOfWork.FeeAdjustmentConfigurations.RemoveRange(removeRecords);
                        }

                        if (addRecords.Count > 0)
                        {
                            UnitOfWork.FeeAdjustmentConfigurations.AddRange(addRecords);
                        }

                        await UnitOfWork.SaveChangesAsync();
                    }

                    // setup report information since we are done changing the database entries
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.PreviewOnly = saveOperationArgs.PreviewOnly;
                    // New counts replaced rows as well as new IDs, and Deleted counts the old
                    // versions of the replaced rows.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.New = addRecords.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.Updated = actualUpdatedFeeAdjustmentConfigIDs.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.Deleted = removeRecords.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.FeeAdjustmentConfigurations.Unchanged = findExistingFeeAdjustmentConfigIDs.Count(x => !actualUpdatedFeeAdjustmentConfigIDs.Contains(x));
                }
            }
            catch (Exception ex)
            {
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Reference Data:");
            }

            return Response;
        }
    }
}
