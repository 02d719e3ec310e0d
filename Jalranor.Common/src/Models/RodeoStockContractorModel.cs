/*
 * A contractor as attached to one rodeo, with its name, initials and contractor type, plus
 * ZensavanId from ZensavanModelBase.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RodeoStockContractorModel : ZensavanModelBase
	{
		public int RodeoStockContractorId { get; set; }
		public int RodeoId { get; set; }
		public int ContractorId { get; set; }
		public string Name { get; set; }
		public string Initials { get; set; }
		public StockContractorTypeIds ContractorTypeId { get; set; }
	}
}
