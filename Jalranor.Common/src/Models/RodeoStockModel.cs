/*
 * One animal as entered at a rodeo, with back and tag numbers, name, brand, and delivery,
 * inspection and draw settings.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RodeoStockModel : ZensavanModelBase
	{
		public int RodeoStockId { get; set; }
		public int RodeoId { get; set; }
		/// <summary>
		/// Holds both the ids and the nested models; nothing here keeps Rodeo or Stock matching
		/// RodeoId or StockId.
		/// </summary>
		public RodeoModel Rodeo { get; set; }
		public int StockId { get; set; }
		public StockModel Stock { get; set; }
		public ZensavanEventIds EventId { get; set; }
		public string BackNumber { get; set; }
		public int TagNumber { get; set; }
		public string Name { get; set; }
		public string Brand { get; set; }
		public DeliveryType DeliveryType { get; set; }
		public StockInspectedStatus InspectedStatus { get; set; }
		public string Alias { get; set; }
		public bool JudgesDraw { get; set; }
	}
}
