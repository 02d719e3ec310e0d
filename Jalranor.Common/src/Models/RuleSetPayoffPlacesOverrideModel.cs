/*
 * Same fields as RuleSetPayoffPlacesModel plus RodeoId and a long ArchiveRuleSetPayoffPlacesId, so
 * go and money ranges and place counts can be held per rodeo.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffPlacesOverrideModel : ZensavanModelBase
	{
		public long ArchiveRuleSetPayoffPlacesId { get; set; }
		public int RodeoId { get; set; }
		public int RuleSetPayoffPlacesId { get; set; }
		public int RodeoTypeId { get; set; }
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public int LowerGo { get; set; }
		public int UpperGo { get; set; }
		public decimal LowerMoney { get; set; }
		public decimal UpperMoney { get; set; }
		public bool HasFinals { get; set; }
		public int NumberPlaces { get; set; }
	}
}
