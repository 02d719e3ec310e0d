/*
 * Holds one result row for display. World earnings and rankings are kept as text, with nullable
 * numeric counterparts in the Sort properties. The row also carries rodeo and aggregate winnings,
 * go placing, and change and completion flags.
 */
namespace Jalranor.MediaViewer.Models
{
    public class MediaResultModel
    {
        public int GoNumber { get; set; }

        public int CompetitionPosition { get; set; }

        public string ContestantName { get; set; }

        public string TotalScore { get; set; }

        public int? GoPlace { get; set; }

        public decimal RodeoWinnings { get; set; }

        public decimal AggregateWinnings { get; set; }

        public int? RodeoRanking { get; set; }

        public string WorldEarnings { get; set; }

        public string WorldRanking { get; set; }

        public string WhatIfWorldEarnings { get; set; }

        public string WhatIfWorldRanking { get; set; }

        /// <summary>
        /// Sort counterparts let rows be ordered numerically while the display text stays
        /// free-form.
        /// </summary>
        public decimal? WorldEarningsSort { get; set; }

        public int? WorldRankingSort { get; set; }

        public decimal? WhatIfWorldEarningsSort { get; set; }

        public int? WhatIfWorldRankingSort { get; set; }

        public bool HasChanged { get; set; }

        public bool IsComplete { get; set; }
    }
}
