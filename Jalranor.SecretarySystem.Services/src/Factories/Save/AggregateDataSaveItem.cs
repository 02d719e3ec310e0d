/*
 * Reconciles locally stored aggregate results for one rodeo with the downloaded aggregate data,
 * keyed by event and local member id; the results are place, score count, summary score, payoff
 * money and ground money. Downloaded records whose member has no positive local mapping are
 * skipped, with no warning. Matching rows are updated, unmatched downloads become new rows, and
 * local rows left unmatched are deleted. Preview mode computes the same counts for the download
 * summary without changing or writing anything. Exceptions, including cancellation, go to
 * CreateError and the shared Response is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class AggregateDataSaveItem : SaveItemBase, ISaveItem
    {
        #region Constructors
        public AggregateDataSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
        #endregion Constructors

        #region Public Properties
        public string Description
        {
            get { return "AggregateData"; }
        }

        public int Order
        {
            // Fixed value; the added-winnings item returns 29.
            get { return 28; }
        }

        #endregion Public Properties

        #region Public Methods
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();
                LoggerService.Instance.Debug("Start SaveAggregateData", saveOperationArgs.ExistingRodeo.RodeoId);
                var startDateTime = DateTime.Now;

                // Already filtered by rodeo, so the match below needs only event and member.
                List<AggregateData> existingRecords = UnitOfWork.AggregateData.Where(a => a.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
                // Copy of all existing rows; matched rows are taken out and the remainder is
                // deleted.
                var removeRecords = new List<AggregateData>(existingRecords);
                var addRecords = new List<AggregateData>();
                var actualUpdatedIds = new List<int>();
                var findExistingIds = new List<int>();
                if (saveOperationArgs.DownloadedRodeoData.AggregateData != null)
                {
                    foreach (var downloadedRecord in saveOperationArgs.DownloadedRodeoData.AggregateData)
                    {
                        // A skipped record never takes a row out of removeRecords, so on a real
                        // save a local row whose member has no positive mapping is deleted.
                        if (!saveOperationArgs.SSToLocalContestantMapping.ContainsKey(downloadedRecord.MemberId) || saveOperationArgs.SSToLocalContestantMapping[downloadedRecord.MemberId].MemberId <= 0)
                        {
                            continue;
                        }
                        // Because existingRecords is never appended to, repeated keys in the
                        // download each build a separate new row.
                        var aData = existingRecords.FirstOrDefault(x => x.EventId == downloadedRecord.EventId
                            && x.MemberId == saveOperationArgs.SSToLocalContestantMapping[downloadedRecord.MemberId].MemberId);
                        if (aData == null)
                        {
                            // Only the key fields are set here. The five data fields keep their
                            // defaults, so the comparison below normally copies the downloaded
                            // values in.
                            aData = new AggregateData
                            {
                                RodeoId = saveOperationArgs.ExistingRodeo.RodeoId,
                                EventId = downloadedRecord.EventId,
                                MemberId = saveOperationArgs.SSToLocalContestantMapping[downloadedRecord.MemberId].MemberId
                            };
                        }
                        var localRecord = aData;
                        // A difference in any one of the five fields marks the row as changed, and
                        // all five are then copied together.
                        if (localRecord.Place != downloadedRecord.Place ||
                            localRecord.NumberScores != downloadedRecord.NumberScores ||
                            localRecord.SummaryScore != downloadedRecord.SummaryScore ||
                            localRecord.PayoffMoney != downloadedRecord.PayoffMoney ||
                            localRecord.GroundMoney != downloadedRecord.GroundMoney)
                        {
                            // In preview a new row keeps its default values; this only matters for
                            // the counts, since the row is never added.
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                localRecord.Place = downloadedRecord.Place;
                                localRecord.NumberScores = downloadedRecord.NumberScores;
                                localRecord.SummaryScore = downloadedRecord.SummaryScore;
                                localRecord.PayoffMoney = downloadedRecord.PayoffMoney;
                                localRecord.GroundMoney = downloadedRecord.GroundMoney;
                            }
                            // New rows have id 0, so copying values into them is not counted as an
                            // update.
                            if (localRecord.AggregateDataId > 0)
                            {
                                actualUpdatedIds.Add(localRecord.AggregateDataId);
                            }
                        }
                        if (localRecord.AggregateDataId == 0)
                        {
                            addRecords.Add(localRecord);
                        }
                        else
                        {
                            // If one local row is matched more than once, its id is added each
                            // time and can be counted more than once as unchanged.
                            findExistingIds.Add(localRecord.AggregateDataId);
                            removeRecords.Remove(localRecord);
                        }
                    }
                }
                if (!saveOperationArgs.PreviewOnly && addRecords.Count > 0)
                {
                    UnitOfWork.AggregateData.AddRange(addRecords);
                }
                if (!saveOperationArgs.PreviewOnly && removeRecords != null && removeRecords.Count > 0)
                {
                    UnitOfWork.AggregateData.RemoveRange(removeRecords);
                }
                if (!saveOperationArgs.PreviewOnly)
                {
                    await UnitOfWork.SaveChangesAsync();
                }

                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AggregateData.PreviewOnly = saveOperationArgs.PreviewOnly;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AggregateData.New = addRecords.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AggregateData.Updated = actualUpdatedIds.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AggregateData.Deleted = removeRecords.Count;
                // Example: local rows 7 and 8, with a download that matches 7 with a different
                // Place and matches 8 with equal values. This gives Updated 1, Unchanged 1,
                // Deleted 0 and New 0.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AggregateData.Unchanged = findExistingIds.Count(x => !actualUpdatedIds.Contains(x));
                LoggerService.Instance.Debug($"End SaveAggregateData.  Took {(DateTime.Now - startDateTime).TotalSeconds} seconds");
            }
            catch (Exception ex)
            {
                // Not rethrown; Response is returned after CreateError.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save AggregateData:");
            }
            return Response;
        }
        #endregion Public Methods
    }
}
