/*
 * Join row pairing an event configuration id with a rodeo stock contractor id for one rodeo, with
 * a long archive key.
 */
namespace Jalranor.Common.Models
{
	public class RodeoStockContractorEventConfigurationModel : ZensavanModelBase
	{
		public long ArchiveRodeoStockContractorEventConfigurationId { get; set; }
		public int RodeoId { get; set; }
		public int RodeoStockContractorEventConfigurationId { get; set; }
		public int EventConfigurationId { get; set; }
		public int RodeoStockContractorId { get; set; }
	}
}
