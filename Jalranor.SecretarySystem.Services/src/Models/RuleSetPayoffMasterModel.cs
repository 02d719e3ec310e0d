/*
 * Holds a rule set's payoff multiplier, its divider and a calculated multiplier.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class RuleSetPayoffMasterModel
    {
        public decimal CalculatedMultiplier { get; set; }
        public decimal PayoffMultiplier { get; set; }
        public decimal PayoffDivider { get; set; }
    }
}
