/*
 * Percentage for ActualPlace within a NumberPlaces count, per rodeo type, event and payoff type.
 * Unlike its override, it carries no RodeoId.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffPercentageModel : ZensavanModelBase
	{
		public int RuleSetPayoffPercentageId { get; set; }
		public int RodeoTypeId { get; set; }
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public int NumberPlaces { get; set; }
		public int ActualPlace { get; set; }
		public decimal Percentage { get; set; }
	}
}
