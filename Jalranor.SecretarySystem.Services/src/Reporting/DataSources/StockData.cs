/*
 * Plain property holder grouping an event identifier with a stock record's tag, brand, name and
 * contractor details.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class StockData
    {
        public EventIds EventId { get; set; }
        public int StockId { get; set; }
        /// <summary>
        /// Nullable, so a row can have no tag number.
        /// </summary>
        public int? TagNumber { get; set; }
        public string Brand { get; set; }
        public string StockName { get; set; }
        public string ContractorName { get; set; }
        public string ContractorInitials { get; set; }
    }
}
