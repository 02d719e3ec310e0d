/*
 * One animal belonging to a contractor: identifier, name, brand, event, back number, optional
 * animal number, animal type and delivery type.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class StockModel : ZensavanModelBase
	{
		public int StockId { get; set; }

		public string StockIdentifier { get; set; }

		public string Name { get; set; }

		public string Brand { get; set; }

		public ZensavanEventIds EventId { get; set; }

		public string BackNumber { get; set; }
		public int ContractorId { get; set; }
		public int? AnimalNumber { get; set; }
		public AnimalTypeIds AnimalTypeId { get; set; }
		public DeliveryType DeliveryType { get; set; }
	}
}
