/*
 * Reports the result type for one item id, with an optional go number and a competition number
 * held as text.
 */
namespace Jalranor.SecretarySystem.Services.Models {
  public class UpdateStockEventResponse {
    public int ItemId { get; set; }
    public StockEventResultType Result { get; set; }
    public int? GoNumber { get; set; }
    public string CompetitionNumber { get; set; }
  }
}
