/*
 * Per-rodeo payoff override for one place of an event and payoff type, giving a PlaceAmount under
 * an OverridePayoutType.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffOverrideModel : ZensavanModelBase
	{
		public long ArchiveRulesetPayoffOverrideId { get; set; }
		public int RodeoId { get; set; }
		public int RulesetPayoffOverrideId { get; set; }
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public OverridePayoutType OverridePayoutType { get; set; }
		public int Place { get; set; }
		public decimal PlaceAmount { get; set; }
	}
}
