namespace Jalranor.Common.Models
{
    /// <summary>
    /// An event entry with the rider and stock names added for display.
    /// </summary>
    public class EventEntryStockModel : EventEntryModel
    {
        /// <summary>
        /// Rider Name
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// Stock Brand
        /// </summary>
        public string StockBrand { get; set; }

        /// <summary>
        /// Stock Name
        /// </summary>
        public string StockName { get; set; }
    }
}
