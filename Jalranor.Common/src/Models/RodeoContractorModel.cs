/*
 * Links a contractor id to a rodeo with its contractor type, plus ZensavanId from
 * ZensavanModelBase.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RodeoContractorModel : ZensavanModelBase
	{
		public int RodeoContractorId { get; set; }
		public int ContractorId { get; set; }
		public int RodeoId { get; set; }
		public StockContractorTypeIds ContractorTypeId { get; set; }
	}
}
