/*
 * One fee amount for a rodeo event and go number under a fee code, optionally narrowed by card
 * type, card level and payment option, with a refundable flag. StockFeeForShortGo pairs with a
 * nullable amount, and UnclaimedGoesInAverage is a separate flag.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class EventFeeConfigurationModel: ZensavanModelBase
    {
        public int EventFeeConfigurationId { get; set; }

        public int RodeoId { get; set; }

        public EventIds EventId { get; set; }

        public FeeCodeIds FeeCodeId { get; set; }

        public CardTypeIds? CardTypeId { get; set; }

        public CardLevelIds? CardLevelId { get; set; }

        public PaymentOptionIds? PaymentOptionId { get; set; }

        public int GoNumber { get; set; }

        public decimal Amount { get; set; }

        public bool Refundable { get; set; }

        public bool StockFeeForShortGo { get; set; }

        public decimal? StockFeeForShortGoAmount { get; set; }
        
        public bool UnclaimedGoesInAverage { get; set; }
    }
}
