/*
 * Carries one stock row for listing: id, brand, name, contractor name and initials, usage count
 * and delivery type.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
	public class StockListModel
	{
		public int StockId { get; set; }
		public string StockBrand { get; set; }
		public string ContractorName { get; set; }
		public string ContractorInitials { get; set; }
		public string StockName { get; set; }
		public int UsageCount { get; set; }
		public string DeliveryType { get; set; }
	}
}
