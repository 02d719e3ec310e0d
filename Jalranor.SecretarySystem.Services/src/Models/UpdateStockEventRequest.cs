/*
 * Carries a nullable stock id with the item ids and entry type it applies to, the same shape as a
 * draw row's StockId, ItemIds and EntryType.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models {
  public class UpdateStockEventRequest {
    public int? StockId { get; set; }
    public List<int> ItemIds { get; set; }
    public StockEntryType EntryType { get; set; }
  }
}
