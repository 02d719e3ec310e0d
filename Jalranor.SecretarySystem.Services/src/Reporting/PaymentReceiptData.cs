/*
 * Values printed on a payment receipt for one contestant.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class PaymentReceiptData
    {
        public string ContestantName { get; set; }
        public int BackNumber { get; set; }
        public string EventsEntered { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal TenderedAmount { get; set; }
        public decimal CashBack { get; set; }
        public PaymentMethodType PayMethod { get; set; }
        /// <summary>
        /// The enum member's name, as produced by ToString.
        /// </summary>
        public string PayMethodString => PayMethod.ToString();
        public string Comments { get; set; }
        public bool DisplayComment { get; set; }
    }
}
