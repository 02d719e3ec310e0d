/*
 * Carries one row of a stock list report. Each row holds the rodeo and event the animal belongs
 * to, the animal's name, brand, number, id and tag, its delivery and contractor, and the ordering
 * values and line number the report uses to arrange rows.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    using System;

    public class StockListData
    {
        public int RodeoId { get; set; }

        public int EventOrder { get; set; }

        public string OrderBy { get; set; }

        public string SortOrder { get; set; }

        public string EventName { get; set; }

        public string EventType { get; set; }

        public string StockName { get; set; }

        public string Brand { get; set; }

        public int StockId { get; set; }

        public int StockNumber { get; set; }

        public string Delivery { get; set; }

        public string ContractorName { get; set; }

        public string CompetitionDescription { get; set; }
        
        /// <summary>
        /// The event selection is kept as an enum value, not a code string, so report logic can
        /// compare it directly.
        /// </summary>
        public Jalranor.Common.Enum.EventSelectionIds EventSelectionId { get; set; }

        public int TagNumber { get; set; }

        public int LineNumber { get; set; }

        public bool IsTimedEvents { get; set; }
        }
}
