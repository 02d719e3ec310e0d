/*
 * Reconciles the added-winnings rows stored locally for one rodeo with the list in the downloaded
 * rodeo data. Each downloaded record is keyed by type, event and a member id translated through
 * the contestant mapping. A matching local row has its amount updated; otherwise a new row is
 * built, and local rows that no download matched are deleted. In preview mode nothing is changed
 * or written, but the same new, updated, deleted and unchanged counts are computed and stored in
 * the download summary. Any exception, including cancellation, is passed to CreateError and the
 * shared Response is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class AddedWinningsSaveItem : SaveItemBase, ISaveItem
    {
        #region Constructors
        public AddedWinningsSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
        #endregion Constructors

        #region Public Properties
        public string Description
        {
            get { return "Added Winnings"; }
        }

        public int Order
        {
            // Fixed value; the aggregate-data item returns 28.
            get { return 29; }
        }

        #endregion Public Properties

        #region Public Methods
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Cancellation throws here, before any database work, and is handled by the catch
                // below like any other exception instead of propagating.
                token.ThrowIfCancellationRequested();
                LoggerService.Instance.Debug("Start SaveAddedWinnings", saveOperationArgs.ExistingRodeo.RodeoId);
                var startDateTime = DateTime.Now;

                // One query loads every row for the rodeo, and all later matching runs in memory
                // against this list.
                List<AddedWinnings> existingRecords = UnitOfWork.AddedWinnings.Where(a => a.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
                // Starts as a copy of all existing rows, and each matched row is taken out, so
                // whatever remains at the end is deleted and counted as Deleted. With no
                // downloaded list, every existing row stays here.
                var removeRecords = new List<AddedWinnings>(existingRecords);
                var addRecords = new List<AddedWinnings>();
                var actualUpdatedIds = new List<int>();
                var findExistingIds = new List<int>();
                if (saveOperationArgs.DownloadedRodeoData.AddedWinnings != null)
                {
                    foreach (var downloadedRecord in saveOperationArgs.DownloadedRodeoData.AddedWinnings)
                    {
                        var nullMemberId = false;
                        Jalranor.ScoreService.Entity.Member sSContestant = null;
                        var mappedMemberId = 0;
                        // A null MemberId fails this test and takes the else branch, so null and
                        // non-positive ids are both treated as having no member.
                        if (downloadedRecord.MemberId > 0)
                        {
                            nullMemberId = false;
                            // Used only to name the contestant in the warning below; it is null
                            // when the contestant list is null or lacks the id.
                            sSContestant = saveOperationArgs.DownloadedRodeoData.Contestants?.FirstOrDefault(x => x.MemberId == downloadedRecord.MemberId);
                            // A missing mapping gives 0, as does a mapping whose local MemberId is
                            // 0.
                            mappedMemberId = !saveOperationArgs.SSToLocalContestantMapping.ContainsKey(downloadedRecord.MemberId.Value) ? 0 : saveOperationArgs.SSToLocalContestantMapping[downloadedRecord.MemberId.Value].MemberId;
                            // An unmapped member only logs a warning. The record is still
                            // processed with mappedMemberId 0, so it is matched and stored under
                            // member 0.
                            if (mappedMemberId <= 0)
                            {
                                var error = "Error in saving AddedWinnings record: Could not find Member in local Database";
                                // When a contestant is found, the message is prefixed with "Member
                                // #", the member number, the trimmed first and last names and " -
                                // ".
                                error = sSContestant == null ? $"{error}" : $"Member #{sSContestant.MemberNumber} {sSContestant.FirstName.SafeTrim()} {sSContestant.LastName.SafeTrim()} - {error}";
                                Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, Common.Logging.Models.TaskType.UpdatingDatabase, Common.Logging.Models.LogLevel.Info, error);
                            }
                        }
                        else
                        {
                            nullMemberId = true;
                            sSContestant = null;
                            mappedMemberId = 0;
                        }

                        // A null local MemberId compares as 0, so a downloaded record with no
                        // member matches a local row with a null member. Because existingRecords
                        // is never appended to, two downloaded records with the same key and no
                        // local row each produce their own new row.
                        var awRecord = existingRecords.FirstOrDefault(x =>
                            x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId
                            && x.AddedWinningsTypeId == downloadedRecord.AddedWinningsTypeId
                            && x.EventId == downloadedRecord.EventId
                            && x.MemberId.GetValueOrDefault() == (nullMemberId ? 0 : mappedMemberId));
                        if (awRecord == null)
                        {
                            // The amount is set at creation, so the comparison below never counts
                            // a new row as updated.
                            awRecord = new AddedWinnings
                            {
                                RodeoId = saveOperationArgs.ExistingRodeo.RodeoId,
                                AddedWinningsTypeId = downloadedRecord.AddedWinningsTypeId,
                                EventId = downloadedRecord.EventId,
                                MemberId = nullMemberId ? null : (int?)mappedMemberId,
                                Amount = downloadedRecord.Amount
                            };
                        }
                        var localRecord = awRecord;
                        // In preview the local amount is left alone, but the id is still recorded,
                        // so Updated shows what a real save would change.
                        if (localRecord.Amount != downloadedRecord.Amount)
                        {
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                localRecord.Amount = downloadedRecord.Amount;
                            }
                            if (localRecord.AddedWinningsId > 0)
                            {
                                actualUpdatedIds.Add(localRecord.AddedWinningsId);
                            }
                        }
                        // An id of 0 means the row has not been saved yet, so it is queued for
                        // insertion instead of being matched.
                        if (localRecord.AddedWinningsId == 0)
                        {
                            addRecords.Add(localRecord);
                        }
                        else
                        {
                            // If two downloaded records match the same local row, its id is added
                            // twice and Unchanged can count it twice; the second Remove has no
                            // effect.
                            findExistingIds.Add(localRecord.AddedWinningsId);
                            removeRecords.Remove(localRecord);
                        }
                    }
                }
                // New rows are counted in the summary even in preview, although nothing is added.
                if (!saveOperationArgs.PreviewOnly && addRecords.Count > 0)
                {
                    UnitOfWork.AddedWinnings.AddRange(addRecords);
                }
                if (!saveOperationArgs.PreviewOnly && removeRecords != null && removeRecords.Count > 0)
                {
                    UnitOfWork.AddedWinnings.RemoveRange(removeRecords);
                }
                if (!saveOperationArgs.PreviewOnly)
                {
                    await UnitOfWork.SaveChangesAsync();
                }

                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AddedWinnings.PreviewOnly = saveOperationArgs.PreviewOnly;
                // Example: local rows 5 (amount 100) and 6, and a download holding row 5's key
                // with amount 150 plus one unknown key. This gives New 1, Updated 1, Deleted 1
                // (row 6) and Unchanged 0.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AddedWinnings.New = addRecords.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AddedWinnings.Updated = actualUpdatedIds.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AddedWinnings.Deleted = removeRecords.Count;
                // Counts matched ids whose amount did not differ.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.AddedWinnings.Unchanged = findExistingIds.Count(x => !actualUpdatedIds.Contains(x));
                LoggerService.Instance.Debug($"End SaveAddedWinnings.  Took {(DateTime.Now - startDateTime).TotalSeconds} seconds");
            }
            catch (Exception ex)
            {
                // The exception is not rethrown here, and Response is returned afterwards.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save AddedWinnings:");
            }
            return Response;
        }
        #endregion Public Methods
    }
}
