/*
 * Plain settable property bag holding stock, event, go and score values; position, scores and
 * entry id are nullable, so callers must handle null.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RideData
    {
        public int StockId { get; set; }
        public EventIds EventId { get; set; }
        public string CompetitionDescripiton { get; set; }
        public string GoNumber { get; set; }
        public int? GoPosition { get; set; }
        public decimal? LeftScore { get; set; }
        public decimal? RightScore { get; set; }
        /// <summary>
        /// Set on its own, since nothing here derives it from LeftScore and RightScore.
        /// </summary>
        public decimal? TotalScore { get; set; }
        public int? EventEntryId { get; set; }
    }
}
