using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services.Download.Common
{
    /// <summary>
    /// After a rodeo restore, every non-JudgesDraw event entry that references stock must have that
    /// stock in the local database. Pure functions here. Identity is ZensavanId + StockIdentifier.
    /// </summary>
    public static class RestoreStockCheck
    {
        /// <summary>
        /// Entries whose stock is not covered by the restored or local stock rows:
        /// StockId &gt; 0 with no stock of that ZensavanId, and a negative StockId with no stock matching
        /// both ZensavanId and StockIdentifier. JudgesDraw entries and entries without a stock id are exempt.
        /// </summary>
        public static List<EventEntryModel> FindEntriesWithMissingStock(
            IEnumerable<RodeoStockModel> restoredStock,
            ICollection<int> restoredContractorZensavanIds,
            IEnumerable<EventEntryModel> entries,
            IEnumerable<Stock> localStock)
        {
            // Restored stock counts only when its contractor is in restoredContractorZensavanIds
            // (or when no such list is given).
            var stock = restoredStock
                .Where(s => s.Stock != null && !s.JudgesDraw &&
                            (restoredContractorZensavanIds == null || restoredContractorZensavanIds.Contains(s.Stock.ContractorId)))
                .Select(s => new { s.Stock.ZensavanId, s.Stock.StockIdentifier })
                .Concat(localStock.Select(s => new { s.ZensavanId, s.StockIdentifier }))
                .ToList();
            // Stock id null or 0 means no stock, so the entry is exempt. A positive id must match
            // an ZensavanId. A negative id must match both the ZensavanId and the identifier. For example,
            // -5 with "A12" needs stock (-5, "A12").
            return entries
                .Where(e => e.JudgesDraw != true && e.StockId != null && e.StockId != 0)
                .Where(e => e.StockId > 0
                    ? !stock.Any(s => s.ZensavanId == e.StockId)
                    : !stock.Any(s => s.ZensavanId == e.StockId && s.StockIdentifier == e.StockIdentifier))
                .ToList();
        }

        /// <summary>
        /// Single-line message for the user and the log; names each distinct identifier (or stock id
        /// when the identifier is blank) in first-seen order.
        /// </summary>
        public static string BuildMessage(int rodeoId, IList<EventEntryModel> entriesWithMissingStock)
        {
            // A blank identifier or "-" falls back to the id alone. Distinct drops repeated stock
            // but keeps first-seen order.
            var stockList = entriesWithMissingStock
                .Select(e => string.IsNullOrWhiteSpace(e.StockIdentifier) || e.StockIdentifier == "-"
                    ? $"stock id {e.StockId}"
                    : $"{e.StockIdentifier} (stock id {e.StockId})")
                .Distinct()
                .ToList();
            // The count is of entries, not distinct stock, so two entries on one animal count as
            // 2.
            int count = entriesWithMissingStock.Count;
            // For a count of 1 the text reads "1 entry", otherwise "N entries".
            return $"Rodeo {rodeoId} can't be restored because the archive is missing stock for {count} entr{(count == 1 ? "y" : "ies")}: " +
                   string.Join(", ", stockList) +
                   ".\nThe rodeo was not restored to this computer. Please call JALRANOR support.";
        }
    }
}
