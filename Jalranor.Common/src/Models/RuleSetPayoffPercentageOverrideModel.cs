/*
 * Same fields as RuleSetPayoffPercentageModel plus RodeoId and a long
 * ArchiveRuleSetPayoffPercentageId, so a percentage row can be held per rodeo.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffPercentageOverrideModel : ZensavanModelBase
	{
		public long ArchiveRuleSetPayoffPercentageId { get; set; }
		public int RodeoId { get; set; }
		public int RuleSetPayoffPercentageId { get; set; }
		public int RodeoTypeId { get; set; }
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public int NumberPlaces { get; set; }
		public int ActualPlace { get; set; }
		public decimal Percentage { get; set; }
	}
}
