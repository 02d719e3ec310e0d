/*
 * One ledger row that ContestantFeeModel builds from either a Fee or a Payment. Item keeps that
 * source entity as object, so callers test its type before using it.
 */
using System;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class FinancialItemModel
    {
        public DateTime CreatedTime { get; set; }
        public decimal Amount { get; set; }
        public decimal? CashBack { get; set; }
        public decimal? CashOnly { get; set; }
        public string Comments { get; set; }
        public string Description { get; set; }
        public object Item { get; set; }
        public FinancialItemType FinancialItemType { get; set; }
        public PaymentMethodType MethodOfPayment { get; set; }
        public int DisplayOrder { get; set; }
    }
}
