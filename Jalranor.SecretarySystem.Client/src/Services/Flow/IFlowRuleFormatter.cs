using Jalranor.SecretarySystem.Client.Models.Flow;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    /// <summary>
    /// Formats flow rules into human-readable text
    /// </summary>
    public interface IFlowRuleFormatter
    {
        /// <summary>
        /// Format a rule into readable text
        /// </summary>
        /// <param name="rule">The rule to format</param>
        /// <returns>Human-readable description of the rule</returns>
        string FormatRule(FlowRule rule);
    }
}
