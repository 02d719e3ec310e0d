/*
 * Syncs a rodeo's local ruleset payoff overrides with the downloaded ones. A download is matched
 * to a local row by event, payoff type and place, or becomes a new row. A changed amount or rodeo
 * is copied onto the row, and local rows that nothing matches are removed. Changes are saved only
 * when PreviewOnly is false, and the counts always go to the download summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class PayoffOverrideSaveItem : SaveItemBase, ISaveItem
    {
        public PayoffOverrideSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork) { }

        public string Description => "Payoff Overrides";

        public int Order => 9;

        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Loads only this rodeo's overrides, which serve both as the match pool and as the
                // set that removals come from.
                var payoffOverrides = UnitOfWork.RulesetPayoffOverrides.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
                    .Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();

                List<RulesetPayoffOverride> addPayoffOverrides = new List<RulesetPayoffOverride>();

                // IDs of local rows that some download matched; rows missing from this list are
                // deleted.
                List<int> findExistingPayoffOverrideIDs = new List<int>();

                List<int> actualUpdatedPayoffOverrideIDs = new List<int>();

                if (saveOperationArgs.DownloadedRodeoData.PayoffOverrides != null &&
                    saveOperationArgs.DownloadedRodeoData.PayoffOverrides.Count > 0)
                {
                    foreach (ScoreService.Entity.RulesetPayoffOverride payoffOverride in saveOperationArgs.DownloadedRodeoData.PayoffOverrides)
                    {
                        // The key is event, payoff type and place. No claimed IDs are excluded
                        // here, so two downloads with the same key both resolve to the same local
                        // row.
                        var dbPayoffOverride = payoffOverrides.FirstOrDefault(x => x.EventId == payoffOverride.EventId
                                                                       && x.RulesetPayoffType == payoffOverride.RulesetPayoffOverrideType
                                                                       && x.Place == payoffOverride.Place) ?? new RulesetPayoffOverride();

                        // For a matched row the three key fields already agree, so only a
                        // different RodeoId or PlaceAmount makes it an update; an unmatched
                        // download gets a new entity, and its fields are filled here.
                        if (dbPayoffOverride.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId
                            || dbPayoffOverride.EventId != payoffOverride.EventId
                            || dbPayoffOverride.RulesetPayoffType != payoffOverride.RulesetPayoffOverrideType
                            || dbPayoffOverride.Place != payoffOverride.Place
                            || dbPayoffOverride.PlaceAmount != payoffOverride.PlaceAmount)
                        {
                            dbPayoffOverride.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                            dbPayoffOverride.EventId = payoffOverride.EventId;
                            dbPayoffOverride.RulesetPayoffType = payoffOverride.RulesetPayoffOverrideType;
                            dbPayoffOverride.Place = payoffOverride.Place;
                            dbPayoffOverride.PlaceAmount = payoffOverride.PlaceAmount;

                            // don't count updates unless something was actually changed
                            if (dbPayoffOverride.RulesetPayoffOverrideId > 0 && !actualUpdatedPayoffOverrideIDs.Contains(dbPayoffOverride.RulesetPayoffOverrideId))
                            {
                                actualUpdatedPayoffOverrideIDs.Add(dbPayoffOverride.RulesetPayoffOverrideId);
                            }
                        }

                        // if it is new, mark it as added
                        if (dbPayoffOverride.RulesetPayoffOverrideId == 0)
                        {
                            addPayoffOverrides.Add(dbPayoffOverride);
                        }
                        // if it already exists in the local database, add it to a list of
                        // existing records to keep and mark the ones not added here for
                        // removal
                        else
                        {
                            // A row matched twice is listed twice, which can make the Unchanged
                            // count larger than the number of distinct rows.
                            findExistingPayoffOverrideIDs.Add(dbPayoffOverride.RulesetPayoffOverrideId);
                        }
                    }
                }

                // A null or empty downloaded list leaves this list empty of IDs, so every loaded
                // override for the rodeo is removed.
                List<RulesetPayoffOverride> removePayoffOverrides = payoffOverrides.Where(
                                x => findExistingPayoffOverrideIDs.Contains(x.RulesetPayoffOverrideId) == false).ToList();

                // if something was deleted, changed, or added
                // commit the changes
                if (!saveOperationArgs.PreviewOnly)
                {
                    if (addPayoffOverrides.Count > 0)
                    {
                        UnitOfWork.RulesetPayoffOverrides.AddRange(addPayoffOverrides);
                    }

                    if (removePayoffOverrides.Count > 0)
                    {
                        UnitOfWork.RulesetPayoffOverrides.RemoveRange(removePayoffOverrides);
                    }

                    // Edits to matched rows are not passed to the repository and reach the
                    // database only if SaveChangesAsync picks up those changed rows.
                    await UnitOfWork.SaveChangesAsync();
                }

                // setup report information since we are done changing the database entries
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.PayoffOverrides.PreviewOnly = saveOperationArgs.PreviewOnly;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.PayoffOverrides.New = addPayoffOverrides.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.PayoffOverrides.Updated = actualUpdatedPayoffOverrideIDs.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.PayoffOverrides.Deleted = removePayoffOverrides.Count;
                // Unchanged counts matched IDs that were not overwritten; e.g. 4 matches with 1
                // updated gives 3.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.PayoffOverrides.Unchanged = findExistingPayoffOverrideIDs.Count(x => !actualUpdatedPayoffOverrideIDs.Contains(x));
            }
            catch (Exception ex)
            {
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Payoff Overrides:");
            }

            return Response;
        }
    }
}
