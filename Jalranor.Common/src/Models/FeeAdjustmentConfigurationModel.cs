/*
 * Links a fee code to a turnout code, optionally narrowed by event, card type, card level and
 * payment option, with a refundable flag; it carries no rodeo id or amount.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class FeeAdjustmentConfigurationModel : ZensavanModelBase
    {
        public int FeeAdjustmentConfigurationId { get; set; }
        public FeeCodeIds FeeCodeId { get; set; }
        public TurnoutCodeIds TurnoutCodeId { get; set; }
        public EventIds? EventId { get; set; }
        public CardTypeIds? CardTypeId { get; set; }
        public CardLevelIds? CardLevelId { get; set; }
        public PaymentOptionIds? PaymentOptionId { get; set; }
        public bool Refundable { get; set; }
    }
}
