/*
 * Gathers one contestant's fees and payments into a single ordered ledger of FinancialItemModel
 * rows. Assigning Fees or Payments stores the collection and rebuilds FinancialItems from both at
 * once, so once both are set the ledger holds both, in whichever order they were assigned.
 * Anything written to FinancialItems directly is replaced on the next such assignment. TotalFees,
 * TotalPayments and Balance are plain values the caller fills in; only TotalCashBack is computed
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class ContestantFeeModel
    {
        private ICollection<Fee> _fees;
        private ICollection<Payment> _payments;
        public Member Contestant { get; set; }
        public ICollection<FinancialItemModel> FinancialItems { get; set; }
        public ICollection<Fee> Fees
        {
            get
            {
                return _fees;
            }
            set
            {
                _fees = value;
                SetFinancialItems();
            }          
        }
        public ICollection<Payment> Payments
        {
            get
            {
                return _payments;
            }
            set
            {
                _payments = value;
                SetFinancialItems();
            }
        }
        public List<int> FeeIdsRefunded { get; set; }
        public decimal TotalFees { get; set; } 
        public decimal TotalPayments { get; set; }
        public decimal Balance { get; set; }
        public decimal TotalCashBack
        {
            get
            {
                // Sums CashBack over every payment except those of type AssociatedWith; with no
                // Payments collection the total is zero.
                if(Payments != null)
                    return Payments.Where(p => p.PaymentType != PaymentType.AssociatedWith).Sum(p => p.CashBack);
                return decimal.Zero;
            }
        }
        public string Events { get; set; }
        
        #region Private Methods

        private void SetFinancialItems()
        {
            var items = new List<FinancialItemModel>();

            if (Fees != null)
            {
                foreach (var fee in Fees)
                {
                    // A missing CreatedTime falls back to the clock at rebuild time, so that value
                    // changes each time the ledger is rebuilt.
                    items.Add(new FinancialItemModel
                    {
                        Amount = fee.Amount,
                        CreatedTime = fee.CreatedTime ?? DateTime.Now,
                        Description = GetFeeDescription(fee),
                        Comments = fee.Comment,
                        Item = fee,
                        FinancialItemType = FinancialItemType.Fee
                    });
                }
            }

            if (Payments != null)
            {
                foreach (var payment in Payments)
                {
                    // Payment, PayPal and Voided map to the item types of the same name; every
                    // other payment type, AssociatedWith included, becomes Adjustment.
                    FinancialItemType FinancialItemType = payment.PaymentType == PaymentType.Payment
                        ? FinancialItemType.Payment
                        : payment.PaymentType == PaymentType.PayPal
                            ? FinancialItemType.PayPal
                            : payment.PaymentType == PaymentType.Voided
                                ? FinancialItemType.Voided
                                : FinancialItemType.Adjustment;

                    // A negative amount overrides that choice: a Payment of -20 becomes a Refund
                    // row, whatever its payment type.
                    if (payment.Amount < decimal.Zero)
                    {
                        FinancialItemType = FinancialItemType.Refund;
                    }

                    // The description is the enum name, for example "Refund" or "Adjustment".
                    var description = FinancialItemType.ToString();

                    items.Add(new FinancialItemModel
                    {
                        Amount = payment.Amount,
                        CreatedTime = payment.CreatedTime ?? DateTime.Now,
                        FinancialItemType = FinancialItemType,
                        MethodOfPayment = payment.PaymentMethod,
                        CashBack = payment.CashBack,
                        CashOnly = payment.CashOnly,
                        Comments = payment.Comment,
                        Description = description,
                        Item = payment
                    });
                }
            }

            // Fees come first in their collection order, then payments. Sort numbers the rows 1 to
            // n in that order, so the order holds through both sorts.
            items = Sort(items);
            items = items.OrderBy(m => m.DisplayOrder).ThenBy(m => m.CreatedTime).ToList();
            FinancialItems = items;
        }

        private string GetFeeDescription(Fee fee)
        {
            // Mount money and trailer fee codes get the fee's EventId and a space in front of the
            // description; every other code uses the description alone.
            if (fee.FeeCodeId != FeeCodeIds.MountMoney && fee.FeeCodeId != FeeCodeIds.TrailerBlock && fee.FeeCodeId != FeeCodeIds.TrailerDecal && fee.FeeCodeId != FeeCodeIds.TrailerBlockAndDecals)
            {
                return fee.FeeCodeId.GetDescription();
            }

            return $"{fee.EventId} {fee.FeeCodeId.GetDescription()}";
        }

        private List<FinancialItemModel> Sort(List<FinancialItemModel> items)
        {
            // Numbers the items 1, 2, 3 and so on in list order. Because every number is distinct,
            // the final OrderBy keeps that order and CreatedTime never has to break a tie.
            var itemOrder = 1;
            foreach (FinancialItemModel item in items)
            {
                item.DisplayOrder = itemOrder++;

                if (item.Item is Payment && item.Item != null)
                {
                    var payment = item.Item as Payment;

                    // Finds the item whose payment's PaymentId equals this payment's
                    // AssociatedPaymentId. SingleOrDefault throws if two payment items share that
                    // id.
                    var associatedItemModel = items.SingleOrDefault(i => i.Item is Payment ? ((Payment)i.Item).PaymentId == payment?.AssociatedPaymentId : false);

                    if (associatedItemModel != null)
                    {
                        // The associated row's number is written to the Payment entity's
                        // DisplayOrder, not to the model item, so the item's own DisplayOrder and
                        // the list order stay as they were.
                        payment.DisplayOrder = associatedItemModel.DisplayOrder;
                    }
                }
            }

            return items.OrderBy(i => i.DisplayOrder).ThenBy(i => i.CreatedTime).ToList();
        }

        #endregion
    }
}
