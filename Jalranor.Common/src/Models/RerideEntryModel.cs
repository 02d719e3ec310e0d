/*
 * Ties a stock id and its identifier to a reride number for a rodeo; the competition event may be
 * null.
 */
namespace Jalranor.Common.Models
{
	public class RerideEntryModel : ZensavanModelBase
	{
		public int RerideEntryId { get; set; }
		public int RodeoId { get; set; }
		public int? CompetitionEventId { get; set; }
		public int StockId { get; set; }
		public int RerideNumber { get; set; }
		public string StockIdentifier { get; set; }
	}
}
