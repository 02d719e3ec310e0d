/*
 * Payoff divider and multiplier keyed by rodeo, rodeo type, event, payoff type, finals flag and go
 * count, plus ZensavanId from ZensavanModelBase.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffMasterModel : ZensavanModelBase
	{
		public int RuleSetPayoffMasterId { get; set; }
		public int RodeoId { get; set; }
		public int RodeoTypeId { get; set; }
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public bool Finals { get; set; }
		public int GoCount { get; set; }
		public decimal PayoffDivider { get; set; }
		public decimal PayoffMultiplier { get; set; }
	}
}
