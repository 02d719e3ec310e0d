/*
 * Turns a flow rule into a short label: an advancement phrase, followed by the placement type and
 * the fill order when each is known, while a null rule gives an empty string.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models.Flow;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    public class FlowRuleFormatter : IFlowRuleFormatter
    {
        public string FormatRule(FlowRule rule)
        {
            if (rule == null) return string.Empty;

            var description = new System.Text.StringBuilder();

            // StandardTop and Bottom both render as "Top N" using AdvanceTopN, WinningsExceed
            // shows the threshold value, and any other type falls back to the enum's description
            // text.
            switch (rule.AdvancementType)
            {
                case BracketAdvanceType.StandardTop:
                case BracketAdvanceType.Bottom:
                    description.Append($"Top {rule.AdvanceTopN}");
                    break;
                case BracketAdvanceType.WinningsExceed:
                    description.Append($"Value > {rule.AdvanceValue}");
                    break;
                case BracketAdvanceType.Unknown:
                    description.Append("No Advancement");
                    // Returns early, so an unknown advancement type never shows placement or fill
                    // order.
                    return description.ToString();
                default:
                    description.Append(rule.AdvancementType.GetDescription());
                    break;
            }

            // Unknown placement and fill order are left out; e.g. a StandardTop rule with
            // AdvanceTopN 5 and both unknown yields just "Top 5".
            if (rule.PlacementType != PlacementType.Unknown)
            {
                description.Append($" by {rule.PlacementType.GetDescription()}");
            }

            if (rule.FillOrder != OrderOfFillType.Unknown)
            {
                description.Append($" (Order: {rule.FillOrder.GetDescription()})");
            }

            return description.ToString();
        }
    }
}
