/*
 * Reconciles one rodeo's stored competitions with the downloaded list by matching on
 * CompetitionType plus SequenceNumber. Unmatched stored rows are deleted together with their
 * dependent rows, unmatched downloaded rows are added, and matched rows are updated when fields
 * differ. Nothing is written in preview mode, but the same counts are still filled into the
 * download summary. A null or empty download leaves both the database and the summary untouched,
 * so it never deletes existing competitions.
 */
namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalranor.Common.Util;
    using Jalranor.SecretarySystem.Data.Local;
    using Jalranor.SecretarySystem.Data.Local.Contracts;
    using Jalranor.SecretarySystem.Data.Local.Entity;

    public class CompetitionSaveItem : SaveItemBase, ISaveItem
    {
        public CompetitionSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public string Description => "Competitions";

        public int Order => 12;

        /// <summary>
        /// Saves happen in three rounds: dependents of removed competitions, then their competition
        /// events, then the competitions together with additions and updates. Any exception is
        /// passed to CreateError with the rodeo id and the shared Response is returned. Rounds
        /// already saved before the failure stay saved.
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                if (saveOperationArgs.DownloadedRodeoData.Competitions != null && saveOperationArgs.DownloadedRodeoData.Competitions.Count > 0)
                {
                    // Loaded once, before any additions, so the add, update and remove passes all
                    // compare against the same stored snapshot. PreviewOnly is passed to
                    // AsNoTrackingIf.
                    var existingCompetitions = UnitOfWork.Competitions.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                    var removeCompetitions = new List<Competition>();
                    var addCompetitions = new List<Competition>();
                    var actualUpdatedCompetitionIds = new List<int>();
                    var findExistingCompetitionIds = new List<int>();
                    // A stored competition survives if any downloaded item has the same type and
                    // sequence number. For example, stored (Bareback, 1) and (Bareback, 2) with a
                    // download of only (Bareback, 1) marks sequence 2 for removal.
                    foreach (var currentCompetition in existingCompetitions)
                    {
                        if (!saveOperationArgs.DownloadedRodeoData.Competitions.Any(x => x.CompetitionType == currentCompetition.CompetitionType
                                                                                         && x.SequenceNumber == currentCompetition.SequenceNumber))
                        {
                            removeCompetitions.Add(currentCompetition);
                        }
                    }

                    foreach (var newCompetition in saveOperationArgs.DownloadedRodeoData.Competitions)
                    {
                        // Downloaded items with SequenceNumber 0 or below are never added. They
                        // still count as matches in the removal pass, so a stored row with the
                        // same key is kept.
                        if (newCompetition.SequenceNumber > 0 && !existingCompetitions.Any(x => x.CompetitionType == newCompetition.CompetitionType
                                                                                                && x.SequenceNumber == newCompetition.SequenceNumber))
                        {
                            addCompetitions.Add(new Competition
                            {
                                CompetitionType = newCompetition.CompetitionType,
                                CompetitionNumber = newCompetition.CompetitionNumber,
                                SequenceNumber = newCompetition.SequenceNumber,
                                Description = newCompetition.Description.SafeTrim(),
                                StartDate = newCompetition.StartDate,
                                RodeoId = saveOperationArgs.ExistingRodeo.RodeoId
                            });
                        }
                    }

                    foreach (var newCompetition in saveOperationArgs.DownloadedRodeoData.Competitions)
                    {
                        // The match key is type plus sequence number, so only CompetitionNumber,
                        // Description or StartDate can differ in the check below. Description is
                        // compared after SafeTrim, so whitespace-only differences do not count as
                        // updates.
                        var existingCompetition = existingCompetitions.FirstOrDefault(x => x.CompetitionType == newCompetition.CompetitionType && x.SequenceNumber == newCompetition.SequenceNumber);
                        if (existingCompetition != null
                            && (existingCompetition.CompetitionType != newCompetition.CompetitionType
                                || existingCompetition.CompetitionNumber != newCompetition.CompetitionNumber
                                || existingCompetition.SequenceNumber != newCompetition.SequenceNumber
                                || existingCompetition.Description != newCompetition.Description.SafeTrim()
                                || existingCompetition.StartDate != newCompetition.StartDate))
                        {
                            existingCompetition.CompetitionType = newCompetition.CompetitionType;
                            existingCompetition.CompetitionNumber = newCompetition.CompetitionNumber;
                            existingCompetition.SequenceNumber = newCompetition.SequenceNumber;
                            existingCompetition.Description = newCompetition.Description.SafeTrim();
                            existingCompetition.StartDate = newCompetition.StartDate;
                            // If the download holds duplicate keys, the same stored row can be
                            // edited more than once and its id listed more than once.
                            actualUpdatedCompetitionIds.Add(existingCompetition.CompetitionId);
                        }

                        // Ids of 0 or below are skipped, so matched rows without a stored id never
                        // count as unchanged.
                        if (existingCompetition != null && existingCompetition.CompetitionId > 0)
                        {
                            findExistingCompetitionIds.Add(existingCompetition.CompetitionId);
                        }
                    }

                    // Additions are only queued here. They are written by the first
                    // SaveChangesAsync that runs on the unit of work.
                    if (!saveOperationArgs.PreviewOnly && addCompetitions.Count > 0)
                    {
                        UnitOfWork.Competitions.AddRange(addCompetitions);
                    }

                    if (removeCompetitions.Count > 0)
                    {
                        var competitionIds = removeCompetitions.Select(x => x.CompetitionId).ToList();
                        if (competitionIds.Count > 0)
                        {
                            // Dependents are found through the competition events of the removed
                            // competitions, not through the competitions directly.
                            var competitionEvents = UnitOfWork.CompetitionEvents.Where(x => competitionIds.Contains(x.CompetitionId)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

                            if (competitionEvents.Count > 0)
                            {
                                var competitionEventIds = competitionEvents.Select(x => x.CompetitionEventId).ToList();
                                
                                // A null CompetitionEventId becomes 0 in the filter, so such
                                // entries match only if a listed event id is 0. This dependent
                                // query and the others are restricted to the current rodeo, except
                                // the flows query.
                                var delEventEntries = UnitOfWork.EventEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                                if (!saveOperationArgs.PreviewOnly && delEventEntries.Count > 0)
                                {
                                    UnitOfWork.EventEntries.RemoveRange(delEventEntries);
                                }

                                var delRerideEntries = UnitOfWork.RerideEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                                if (!saveOperationArgs.PreviewOnly && delRerideEntries.Count > 0)
                                {
                                    UnitOfWork.RerideEntries.RemoveRange(delRerideEntries);
                                }

                                var delExhibitEntries = UnitOfWork.ExhibitEntries.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                                if (!saveOperationArgs.PreviewOnly && delExhibitEntries != null && delExhibitEntries.Count > 0)
                                {
                                    UnitOfWork.ExhibitEntries.RemoveRange(delExhibitEntries);
                                }

                                // Reride histories are filtered through their EventEntry
                                // navigation. The event entries removed above are still in the
                                // database at this point, because no save has run yet.
                                var delRerideHistories = UnitOfWork.RerideHistories.Where(x => x.EventEntry.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.EventEntry.CompetitionEventId ?? 0)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                                if (!saveOperationArgs.PreviewOnly && delRerideHistories.Count > 0)
                                {
                                    UnitOfWork.RerideHistories.RemoveRange(delRerideHistories);
                                }

                                var delCompetitionEventFlowCompEvents = UnitOfWork.CompetitionEventFlows.Where(x => competitionEventIds.Contains(x.CompetitionEventId)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                                if (!saveOperationArgs.PreviewOnly && delCompetitionEventFlowCompEvents.Count > 0)
                                {
                                    UnitOfWork.CompetitionEventFlows.RemoveRange(delCompetitionEventFlowCompEvents);
                                }

                                // In preview mode every dependent query still runs, so the summary
                                // reports what would be deleted.
                                var delRideResults = UnitOfWork.Rides.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId && competitionEventIds.Contains(x.CompetitionEventId ?? 0)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                                if (!saveOperationArgs.PreviewOnly)
                                {
                                    if (delRideResults.Count > 0)
                                    {
                                        UnitOfWork.Rides.RemoveRange(delRideResults);
                                    }
                                    // Flushes all pending work on the unit of work before the
                                    // competition events are removed. This includes the dependent
                                    // removals and any queued additions and edits, so rows
                                    // pointing at those events are deleted first.
                                    await UnitOfWork.SaveChangesAsync();
                                }

                                // Dependent counts are added with += rather than assigned. Exhibit
                                // entries are queried and removed but not counted here.
                                saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventEntries.Deleted += delEventEntries.Count;
                                saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.Deleted += delRerideEntries.Count;
                                saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.Deleted += delRerideHistories.Count;
                                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.Deleted += delCompetitionEventFlowCompEvents.Count;
                                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.Deleted += delRideResults.Count;

                                if (!saveOperationArgs.PreviewOnly)
                                {
                                    // Competition events are removed only after their dependents
                                    // have been saved away.
                                    UnitOfWork.CompetitionEvents.RemoveRange(competitionEvents);
                                    await UnitOfWork.SaveChangesAsync();
                                }

                                saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEvents.Deleted += competitionEvents.Count;
                            }
                        }

                        // Competitions are removed whether or not any competition events were
                        // found for them.
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            UnitOfWork.Competitions.RemoveRange(removeCompetitions);
                        }
                    }

                    if (!saveOperationArgs.PreviewOnly)
                    {
                        // Writes the competition removals plus any additions and edits that no
                        // earlier save has flushed, including when nothing was removed.
                        await UnitOfWork.SaveChangesAsync();
                    }

                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Competitions.PreviewOnly = saveOperationArgs.PreviewOnly;
                    // Competition counts are assigned rather than accumulated, unlike the
                    // dependent counts above.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Competitions.New = addCompetitions.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Competitions.Updated = actualUpdatedCompetitionIds.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Competitions.Deleted = removeCompetitions.Count;
                    // Unchanged counts matched stored ids that were never edited. Three matched
                    // rows with one edited give 2. Duplicate ids in the list are each counted.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Competitions.Unchanged = findExistingCompetitionIds.Count(x => !actualUpdatedCompetitionIds.Contains(x));
                }
            }
            catch (Exception exc)
            {
                // Anything queued after the last successful save is not written by this method.
                CreateError(exc, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Competitions:");
            }

            return Response;
        }
    }
}
