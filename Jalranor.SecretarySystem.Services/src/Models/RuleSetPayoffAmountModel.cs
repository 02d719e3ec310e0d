/*
 * Describes one payout place in a rule set, given as a percentage or an amount, with its place
 * count and override type.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class RuleSetPayoffAmountModel
    {
        public OverridePayoutType OverridePayoutType { get; set; }
        public int NumberPlaces { get; set; }
        public int ActualPlace { get; set; }
        public decimal Percentage { get; set; }
        public decimal Amount { get; set; }
    }
}
