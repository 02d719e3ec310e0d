/*
 * Number of paying places for a go range and a money range, per rodeo type, event, payoff type and
 * finals flag. It carries no RodeoId.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetPayoffPlacesModel : ZensavanModelBase
	{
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
