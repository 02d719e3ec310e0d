/*
 * Syncs a rodeo's local payment rows with the payments in the downloaded rodeo data. Each
 * downloaded payment is matched to a local row or turned into a new one, changed fields are copied
 * over, and any local row left unmatched is removed. Payments whose contestant has no local
 * mapping are skipped and logged as warnings. Writes happen only when PreviewOnly is false, but
 * the new, updated, deleted and unchanged counts always go to the download summary. The class
 * reports its description and an Order of 26 through ISaveItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class PaymentsSaveItem : SaveItemBase, ISaveItem
    {
        public PaymentsSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork) { }

        public string Description => "Payments";

        public int Order => 26;
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Only this rodeo's local payments are loaded; this list is both the pool that
                // downloads are matched against and the set that unmatched rows are removed from.
                List<Payment> payments = UnitOfWork.Payments.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();

                List<Payment> addPayments = new List<Payment>();

                // IDs of local rows already claimed by a downloaded payment; each one is barred
                // from later matches and is kept from removal.
                List<int> findExistingPaymentIDs = new List<int>();

                // IDs of existing rows that had at least one field overwritten; the Contains check
                // keeps each row counted once.
                List<int> actualUpdatedPaymentIds = new List<int>();

                // loop through all Payments from the ScoreServices
                if (saveOperationArgs.DownloadedRodeoData.Payments != null &&
                    saveOperationArgs.DownloadedRodeoData.Payments.Count > 0)
                {
                    foreach (ScoreService.Entity.Payment payment in saveOperationArgs.DownloadedRodeoData.Payments)
                    {
                        // make sure the contestant exists - a free contestant may have been
                        // removed from the entry list
                        if (saveOperationArgs.SSToLocalContestantMapping.ContainsKey(payment.MemberId)
                            && saveOperationArgs.SSToLocalContestantMapping[payment.MemberId].MemberId > 0)
                        {
                            // A match needs the mapped local member plus the same associated
                            // payment, type, method, amount, cash back and cash-only flag, and a
                            // row not yet claimed. Example: two identical downloaded 20.00
                            // payments for one member, with local rows 7 and 9; the first claims
                            // 7, the second skips 7 and takes 9. A third identical one would get a
                            // new Payment.
                            Payment dbPayment = payments.FirstOrDefault(
                                                    x => x.MemberId == saveOperationArgs.SSToLocalContestantMapping[payment.MemberId].MemberId
                                                        && x.AssociatedPaymentId == payment.AssociatedPaymentId
                                                        && x.PaymentType == payment.PaymentType
                                                        && x.PaymentMethod == payment.PaymentMethod
                                                        && x.Amount == payment.Amount
                                                        && x.CashBack == payment.CashBack
                                                        && x.CashOnly == payment.CashOnly
                                                        && !findExistingPaymentIDs.Contains(x.PaymentId)) ?? new Payment();

                            // Comment and DisplayOrder are not match keys, so a matched row whose
                            // trimmed comment or display order differs lands here as an update; a
                            // new Payment lands here whenever a field differs from its defaults.
                            if (dbPayment.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId
                                || dbPayment.Amount != payment.Amount
                                || dbPayment.AssociatedPaymentId != payment.AssociatedPaymentId
                                || dbPayment.CashBack != payment.CashBack
                                || dbPayment.CashOnly != payment.CashOnly
                                || dbPayment.Comment != StringUtil.SafeTrim(payment.Comment)
                                || dbPayment.MemberId != saveOperationArgs.SSToLocalContestantMapping[payment.MemberId].MemberId
                                || dbPayment.DisplayOrder != payment.DisplayOrder
                                || dbPayment.PaymentMethod != payment.PaymentMethod
                                || dbPayment.PaymentType != payment.PaymentType)
                            {
                                dbPayment.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                                dbPayment.Amount = payment.Amount;
                                dbPayment.AssociatedPaymentId = payment.AssociatedPaymentId;
                                dbPayment.CashBack = payment.CashBack;
                                dbPayment.CashOnly = payment.CashOnly;
                                dbPayment.Comment = StringUtil.SafeTrim(payment.Comment);
                                dbPayment.MemberId = saveOperationArgs.SSToLocalContestantMapping[payment.MemberId].MemberId;
                                dbPayment.DisplayOrder = payment.DisplayOrder;
                                dbPayment.PaymentMethod = payment.PaymentMethod;
                                dbPayment.PaymentType = payment.PaymentType;
                                // The created and modified times are copied but never compared, so
                                // a download that differs only in these times is not written or
                                // counted.
                                dbPayment.CreatedTime = payment.CreatedTime;
                                dbPayment.LastModifiedTime = payment.LastModifiedTime;

                                // don't count updates unless something was actually changed
                                if (dbPayment.PaymentId > 0 && !actualUpdatedPaymentIds.Contains(dbPayment.PaymentId))
                                {
                                    actualUpdatedPaymentIds.Add(dbPayment.PaymentId);
                                }
                            }

                            // if it is new, mark it as added
                            if (dbPayment.PaymentId == 0)
                            {
                                addPayments.Add(dbPayment);
                            }
                            // if it already exists in the local database, add it to a list of
                            // existing records to keep and mark the ones not added here for
                            // removal
                            else
                            {
                                // Each local row is matched by at most one downloaded payment,
                                // so its ID is listed once.
                                findExistingPaymentIDs.Add(dbPayment.PaymentId);
                            }
                        }
                        // the Member is no longer in the RODEO so log a warning
                        else
                        {
                            // Falls back to an empty Member so the warning text can still be built
                            // when the contestant list is null or lacks this member ID.
                            ScoreService.Entity.Member contestant = (saveOperationArgs.DownloadedRodeoData.Contestants == null ? null
                                                    : saveOperationArgs.DownloadedRodeoData.Contestants.FirstOrDefault(
                                                        x => x.MemberId == payment.MemberId)) ?? new ScoreService.Entity.Member();

                            // The skipped payment claims no local row, so a local row it would
                            // have matched is removed below.
                            Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                    TaskType.Download, LogLevel.Info,
                                    string.Format("Contestant ID {0}: {1} {2} {3} {4} for Payment {5} {6} {7} not found in local database to add Payment record",
                                        payment.MemberId,
                                        EnumerateUtil.GetDescription(contestant.CardTypeId),
                                        contestant.MemberNumber,
                                        StringUtil.SafeTrim(contestant.FirstName),
                                        StringUtil.SafeTrim(contestant.LastName),
                                        payment.PaymentType.ToString(),
                                        payment.Amount.ToString("C"),
                                        payment.Comment));
                        }
                    }
                }

                // Every loaded row not claimed above is removed, so a null or empty downloaded
                // list removes all of this rodeo's local payments.
                List<Payment> removePayments = payments.Where(
                                x => findExistingPaymentIDs.Contains(x.PaymentId) == false).ToList();

                // if something was deleted, changed, or added
                // commit the changes
                if (!saveOperationArgs.PreviewOnly)
                {
                    // Only adds and removals are passed to the repository; edits to existing rows
                    // rely on SaveChangesAsync picking up the changed rows.
                    if (addPayments.Count > 0)
                    {
                        UnitOfWork.Payments.AddRange(addPayments);
                    }

                    if (removePayments.Count > 0)
                    {
                        UnitOfWork.Payments.RemoveRange(removePayments);
                    }

                    await UnitOfWork.SaveChangesAsync();
                }

                // setup report information since we are done changing the database entries
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Payments.PreviewOnly = saveOperationArgs.PreviewOnly;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Payments.New = addPayments.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Payments.Updated = actualUpdatedPaymentIds.Count;
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Payments.Deleted = removePayments.Count;
                // Unchanged counts claimed rows that were never overwritten; e.g. 5 claimed with 2
                // of them updated gives 3.
                saveOperationArgs.PartialDownloadInfo.DownloadSummary.Payments.Unchanged = findExistingPaymentIDs.Count(x => !actualUpdatedPaymentIds.Contains(x));
            }
            catch (Exception ex)
            {
                // An exception skips the summary lines, so the counts are not set when a failure
                // happens before them.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Payments:");
            }

            return Response;
        }
    }
}
