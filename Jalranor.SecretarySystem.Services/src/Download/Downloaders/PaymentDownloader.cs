using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloads payments for the destination rodeo, mapping remote person and payment IDs to local
    /// ones and decoding negative fee references into local fee IDs.
    /// </summary>
    public class PaymentDownloader : DownloaderBase<PaymentModel, Payment>
    {
        public List<Member> Members { get; set; }
        public List<Payment> AssociatedPayments { get; set; }

        /// <summary>
        /// Caches are filled once per run from SourceItems; an empty Members list is reloaded, but
        /// an empty AssociatedPayments list is not.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Load all Members that match the ZensavanPersonId in SourceItems
            if (Members == null || !Members.Any())
            {
                var memberIds = SourceItems.Where(e => e.PersonId != 0).Select(e => e.PersonId);
                // Members are matched on ZensavanPersonId within the destination rodeo only, so a
                // person with no local member in this rodeo maps to MemberId 0.
                var members = await UnitOfWork.Members.AsNoTracking().Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();
                Members = members;
            }
            // Load all associated payments that match the ZensavanId in SourceItems
            if (AssociatedPayments == null)
            {
                var ids = SourceItems.Where(e => e.AssociatedPaymentId != 0).Select(e => e.AssociatedPaymentId).ToList();
                // Only payments already stored locally can be found here; links to payments
                // written later in the same run are rebuilt in FinalProcessing.
                var payments = await UnitOfWork.Payments.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId)).ToListAsync();
                AssociatedPayments = payments ?? new List<Payment>();
            }
        }
        public PaymentDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Existing payments for the rodeo are deleted before the download, so destination IDs
            // are always new and any stored links are stale.
            DeleteRecords = true;
            DeleteBeforeDownload = true;
        }

        /// <summary>
        /// Members and fees must exist locally first, because Process resolves MemberId and
        /// AssociatedFeeId against them.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            // table dependencies - tables that need to be load first
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader),
                typeof(FeeDownloader)
            };
        }

        protected override DownloadAction DownloadAction
        {
            get { return DownloadAction.Payment; }
        }

        protected override RestoreAction RestoreAction
        {
            get { return RestoreAction.Payment; }
        }

        protected override int GetPrimaryKey(Payment item)
        {
            return item.PaymentId;
        }

        protected override Expression<Func<Payment, bool>> GetDestinationCriteria()
        {
            return p => p.RodeoId == DestinationRodeoId;
        }

        protected override IQueryable<Payment> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet().Include(x => x.Member);
        }

        protected override Func<Payment, bool> GetDestinationItemExpression(PaymentModel source)
        {
            // ZensavanId 0 never matches, so records without a remote ID are always treated as new
            // rather than overwriting another zero-ID record.
            return d => (d.RodeoId == DestinationRodeoId && d.ZensavanId != 0 && source.ZensavanId == d.ZensavanId);
        }

        protected override async Task<DownloaderResult> Process(PaymentModel source, Payment destination)
        {
            var retval = await base.Process(source, destination);
            try
            {
                await EnsureReferenceDataLoadedAsync();
                // A null DestinationRodeoId is stored as 0.
                destination.RodeoId = DestinationRodeoId ?? 0;
                // Null when the associated payment is not yet stored locally.
                destination.AssociatedPaymentId = AssociatedPayments?.FirstOrDefault(x => x.ZensavanId == source.AssociatedPaymentId)?.PaymentId;
                destination.MemberId = Members?.FirstOrDefault(x => x.ZensavanPersonId == source.PersonId)?.MemberId ?? 0;
                // A missing or MinValue payment date falls back to the rodeo start date, or to
                // null if the rodeo is not found.
                if (source.PaymentDate is null || source.PaymentDate == DateTime.MinValue)
                {
                    destination.CreatedTime = UnitOfWork.Rodeos
                        .Where(x => x.RodeoId == DestinationRodeoId)
                        .Select(x => x.StartDate)
                        .FirstOrDefault();
                }
                else
                {
                    destination.CreatedTime = source.PaymentDate;
                }
                // Fees are reloaded for every payment processed.
                var fees = await UnitOfWork.Fees
                    .AsNoTracking()
                    .Where(f => f.RodeoId == DestinationRodeoId).ToListAsync();

                // AssociatedFeeId still holds the remote value here; SetAssociatedFeeIds turns it
                // into a local fee ID or null.
                destination.AssociatedFeeId = SetAssociatedFeeIds(destination, fees);
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = nameof(PaymentDownloader) + ": " + ex.Message;
            }
            return retval;
        }

        protected override async Task FinalProcessing(IList<Payment> destinationItems)
        {
            // The payments of this run are saved first, so the query below finds them with their
            // local ids.
            await UnitOfWork.SaveChangesAsync();

            //Lets get all the payments we are about to update with payment ids so we can set the associated
            var payments = await UnitOfWork.Payments
                .Where(x => x.RodeoId == DestinationRodeoId).ToListAsync();

            //this is the only table with a self reference.
            await UnitOfWork.Fees
                .AsNoTracking()
                .Where(f => f.RodeoId == DestinationRodeoId).ToListAsync();

            if (payments != null && payments.Any())
            {
                // Runs after all payments are saved, so both ends of each link now have local IDs
                // regardless of download order.
                foreach (var originalSourceItem in SourceItems)
                {
                    //First, set the destination payment Id to NULL. Because the Id's are currently tied to the previous database we have to reset them.
                    Payment destinationPayment = payments.FirstOrDefault(GetDestinationItemExpression(originalSourceItem));
                    if (destinationPayment != null)
                    {
                        // Cleared first so that a payment whose associated source payment is not
                        // in this run keeps no stale ID.
                        destinationPayment.AssociatedPaymentId = null;

                        //Find the source item that points to this payment id, so we can reconstruct the correct payment ids in the new database.
                        //This is very similar to the above, but in the opposite direction. The above looks at the destination items, and sets the key to null
                        //This one looks at the source items, find matches in the source items to set the Id, because there is no guarantee that the source item will
                        //be downloaded first, so it might not have a destination id to point to correctly.
                        PaymentModel sourceItemWithAssociation = SourceItems?.FirstOrDefault(x => x.PaymentId == originalSourceItem.AssociatedPaymentId);

                        //If we have the source item that this destination should be associated to, we need to find the destination item with the corresponding id.
                        if (sourceItemWithAssociation != null)
                        {
                            Payment otherDestinationPayment = payments.FirstOrDefault(GetDestinationItemExpression(sourceItemWithAssociation));

                            //If we found it, just set back the id.
                            if (otherDestinationPayment != null)
                            {
                                destinationPayment.AssociatedPaymentId = otherDestinationPayment?.PaymentId;
                            }
                        }
                    }
                }
            }

            await base.FinalProcessing(destinationItems);
        }

        /// <summary>
        /// Positive values are treated as real fee IDs and returned unchanged. A negative value
        /// encodes a fee code and an event separated by the digits "987", e.g. -59871 gives "-5"
        /// and "1", so fee code 5 and event 1. Zero, an empty fee list or a value without the
        /// separator gives null.
        /// </summary>
        private int? SetAssociatedFeeIds(Payment payment, List<Fee> fees)
        {
            if (fees == null || fees.Count() <= 0 || payment == null || payment.AssociatedFeeId == 0)
            {
                return null;
            }
            if (payment.AssociatedFeeId > 0)
            {
                return payment.AssociatedFeeId;
            }

            // RemoveEmptyEntries drops empty parts, so a separator at either end leaves fewer than
            // two parts and returns null; only the first two parts are used.
            var feeIdParts = payment.AssociatedFeeId.ToString().Split(new string[] { "987" }, StringSplitOptions.RemoveEmptyEntries);
            if(feeIdParts == null || feeIdParts.Length <= 1)
            {
                return null;
            }
            var fcString = feeIdParts[0];
            var evtString = feeIdParts[1];
            var fcInt = 0;
            var eventInt = 0;
            var zensavanEvtId = ZensavanEventIds.Unknown;
            if (!string.IsNullOrEmpty(fcString))
            {
               // The first part keeps the minus sign of the whole value, so negating it gives a
               // positive fee code.
               fcInt = Convert.ToInt32(fcString) * -1;

            }
            if (!string.IsNullOrEmpty(evtString))
            {
                eventInt = Convert.ToInt32(evtString);
                zensavanEvtId = (ZensavanEventIds)eventInt;
            }

            // The fee must belong to the same local member, so MemberId has to be set before this
            // call.
            var found = fees.Where(f => 
                f.MemberId == payment.MemberId &&
                f.EventId == LegacyUtil.ToEventId(zensavanEvtId) &&
                f.FeeCodeId == (FeeCodeIds)fcInt).FirstOrDefault();

            return found == null ? null : (int?)found.FeeId;
        }

        protected override Expression<Func<Payment, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Return all payments for a restore
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.PaymentId);
            }
            return c => DeleteRecords;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Datafile;
        }
    }
}
