/*
 * Same fields as RuleSetPayoffMasterModel plus a long ArchiveRuleSetPayoffMasterId key; nothing in
 * this class ties it to a master row.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffMasterOverrideModel : ZensavanModelBase
	{
		public long ArchiveRuleSetPayoffMasterId { get; set; }
		public int RodeoId { get; set; }
		public int RuleSetPayoffMasterId { get; set; }
		public int RodeoTypeId { get; set; }
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public bool Finals { get; set; }
		public int GoCount { get; set; }
		public decimal PayoffDivider { get; set; }
		public decimal PayoffMultiplier { get; set; }
	}
}
