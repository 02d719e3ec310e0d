/*
 * One money amount for a rodeo event and go number under a money code, optionally narrowed by card
 * type, card level and payment option, with a refundable flag; unlike EventFeeConfigurationModel
 * it has an archive id.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class EventMoneyConfigurationModel : ZensavanModelBase
    {
        public long ArchiveEventMoneyConfigurationId { get; set; }
        public int RodeoId { get; set; }
        public int EventMoneyConfigurationId { get; set; }
        public EventIds EventId { get; set; }
        public MoneyCodeIds MoneyCodeId { get; set; }
        public CardTypeIds? CardTypeId { get; set; }
        public CardLevelIds? CardLevelId { get; set; }
        public PaymentOptionIds? PaymentOptionId { get; set; }
        public int GoNumber { get; set; }
        public decimal Amount { get; set; }
        public bool Refundable { get; set; }
    }
}
