/*
 * Reconciles the fees downloaded for a rodeo against the fees already stored locally for that
 * rodeo. Each downloaded fee is matched to a local row by event, mapped local member and fee code.
 * It is then counted as new, updated or unchanged, and local rows left unmatched are deleted. In
 * preview mode nothing is written, but the same counts are still placed in the download summary.
 * The shared Response from the base class collects warnings and is returned in every case.
 */
namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    using Jalranor.Common.Logging;
    using Jalranor.Common.Logging.Models;
    using Jalranor.Common.Util;
    using Jalranor.SecretarySystem.Data.Local;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalranor.SecretarySystem.Data.Local.Contracts;

    /// <seealso cref="Jalranor.SecretarySystem.Services.Factories.Save.ISaveItem" />
    public class FeesSaveItem : SaveItemBase, ISaveItem
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FeesSaveItem" /> class.
        /// </summary>
        /// <param name="unitOfWork">The unit of work.</param>
        public FeesSaveItem(ISecretarySystemUnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        #endregion Constructor

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description => "Fees";

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public int Order => 25;

        #region Public Methods

        /// <summary>
        /// Saves the entity asynchronously.
        /// </summary>
        /// <param name="saveOperationArgs">The args.</param>
        /// <param name="token">The token.</param>
        /// <returns>
        /// A <see cref="ServiceResponse" /> indicating whether or not the call succeeded
        /// and containing the new/updated records if the call did succeed.
        /// </returns>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, System.Threading.CancellationToken token)
        {
            try
            {
                // Pull Existing Fees
                var existingFees = UnitOfWork.Fees.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();


                // Set up result parameters
                List<Fee> addFees = new List<Fee>();
                // Local FeeIds that a downloaded fee matched. Any existing fee missing from this
                // list is removed further down.
                List<int> findExistingFeeIDs = new List<int>();
                // Only rows that already had a FeeId and whose values changed are listed here, so
                // new fees are never counted as updates.
                List<int> actualUpdatedFeeIds = new List<int>();


                // Populate Save Parameters/DB Objects
                if (saveOperationArgs.DownloadedRodeoData.Fees != null && saveOperationArgs.DownloadedRodeoData.Fees.Count > 0)
                {
                    foreach (var fee in saveOperationArgs.DownloadedRodeoData.Fees)
                    {
                        // Fees whose downloaded member has no mapping, or maps to a MemberId of
                        // zero or less, are skipped with a warning. Their existing local fee is
                        // then never marked as found, so it lands in the delete list.
                        if (!saveOperationArgs.SSToLocalContestantMapping.ContainsKey(fee.MemberId) || saveOperationArgs.SSToLocalContestantMapping[fee.MemberId].MemberId <= 0)
                        {
                            var contestant = saveOperationArgs.DownloadedRodeoData.Contestants != null ? saveOperationArgs.DownloadedRodeoData.Contestants.FirstOrDefault(x => x.MemberId == fee.MemberId) : null;
                            // The empty placeholder only lets the warning text be built when the
                            // contestant is absent from the download; its fields print as
                            // defaults.
                            if (contestant == null) contestant = new Jalranor.ScoreService.Entity.Member();

                            this.Response = this.AddWarningToResponseAndLog(this.Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ImportData, LogLevel.Info, 
                                $"Contestant ID {fee.MemberId}: {contestant.CardTypeId.GetDescription()} {contestant.MemberNumber} {contestant.FirstName.SafeTrim()} {contestant.LastName.SafeTrim()} for Fee {fee.EventId} {fee.FeeCodeId} {fee.Amount.ToString("C")} not found in local database to add Fee record");
                            continue;
                        }

                        // If nothing matches, a fresh Fee with FeeId 0 is used, which the check
                        // further down turns into an add.
                        var compareFee = existingFees.FirstOrDefault(x => x.EventId == fee.EventId && x.MemberId == saveOperationArgs.SSToLocalContestantMapping[fee.MemberId].MemberId && x.FeeCodeId == fee.FeeCodeId) ?? new Fee();

                        // MemberId, EventId and FeeCodeId are the match keys, so for a found row
                        // only RodeoId, Amount and the trimmed Comment can differ. Timestamps are
                        // not compared, so a change to a timestamp alone is not an update.
                        if (compareFee.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId
                            || compareFee.Amount != fee.Amount
                            || compareFee.Comment != fee.Comment.SafeTrim()
                            || compareFee.MemberId != saveOperationArgs.SSToLocalContestantMapping[fee.MemberId].MemberId
                            || compareFee.EventId != fee.EventId
                            || compareFee.FeeCodeId != fee.FeeCodeId)
                        {
                            compareFee.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                            compareFee.Amount = fee.Amount;
                            compareFee.Comment = fee.Comment.SafeTrim();
                            compareFee.MemberId = saveOperationArgs.SSToLocalContestantMapping[fee.MemberId].MemberId;
                            // The downloaded time is kept only if it is set and the fee has a
                            // positive FeeId. For example, FeeId 0 gives DateTime.Now.
                            compareFee.CreatedTime = fee.CreatedTime != DateTime.MinValue && fee.FeeId > 0 ? fee.CreatedTime : DateTime.Now;
                            compareFee.EventId = fee.EventId;
                            compareFee.FeeCodeId = fee.FeeCodeId;
                            compareFee.LastModifiedTime = fee.LastModifiedTime != DateTime.MinValue && fee.FeeId > 0 ? fee.LastModifiedTime : DateTime.Now;

                            // The Contains guard keeps each local FeeId in the list at most once,
                            // even when several downloaded fees match the same row.
                            if (compareFee.FeeId > 0 && !actualUpdatedFeeIds.Contains(compareFee.FeeId))
                            {
                                actualUpdatedFeeIds.Add(compareFee.FeeId);
                            }
                        }

                        // Matched rows that changed are not passed to any add or update call here;
                        // the SaveChangesAsync call is the only step that follows their edits.
                        if (compareFee.FeeId == 0)
                        {
                            addFees.Add(compareFee);
                        }
                        else
                        {
                            findExistingFeeIDs.Add(compareFee.FeeId);
                        }
                    }
                }


                // Identify Defunct Fee Codes
                var removeFees = existingFees.Where(x => !findExistingFeeIDs.Contains(x.FeeId)).ToList();


                // Counts are worked out before this check, so a preview reports exactly what a
                // real save would do.
                if (!saveOperationArgs.PreviewOnly)
                {
                    // Process Database Operations
                    if (addFees.Count > 0)
                    {
                        UnitOfWork.Fees.AddRange(addFees);
                    }

                    if (removeFees.Count > 0)
                    {
                        UnitOfWork.Fees.RemoveRange(removeFees);
                    }
                    
                    await UnitOfWork.SaveChangesAsync();
                }


                // Update Download Summary Object with Save Results
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Fees.PreviewOnly = saveOperationArgs.PreviewOnly;
                // Example: the local store has 4 fees and 5 are downloaded. One has no mapped
                // member, one has no match, and 3 match, of which 1 differs. The result is New 1,
                // Updated 1, Unchanged 2 and Deleted 1, since 4 local fees minus 3 matched leaves
                // 1.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Fees.New = addFees.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Fees.Updated = actualUpdatedFeeIds.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Fees.Deleted = removeFees.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Fees.Unchanged = findExistingFeeIDs.Count(x => !actualUpdatedFeeIds.Contains(x));
            }
            catch (Exception e)
            {
                // Exceptions do not propagate. Summary fields that would have been set after the
                // failing step keep their earlier values, and Response is still returned.
                CreateError(e, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Fees:");
            }

            return Response;
        }

        #endregion Public Methods
    }
}
