/*
 * Holds one ride row with its position, team, turnout and ride codes, and score. Money and
 * rankings are numeric, and the world figures are nullable. The row also records whether all rides
 * are complete.
 */
namespace Jalranor.MediaViewer.Models
{
    public class MediaRideModel
    {
        public int GoNumber { get; set; }

        public int CompetitionPosition { get; set; }

        public int DisplayOrder { get; set; }

        public int TeamId { get; set; }

        public string ContestantName { get; set; }

        public int? GoPlace { get; set; }

        public string TurnoutCode { get; set; }

        public decimal TotalScore { get; set; }

        /// <summary>
        /// Gives the number of decimal places that apply to TotalScore.
        /// </summary>
        public int DecimalPrecision { get; set; }

        public string RideCode { get; set; }

        public decimal RodeoWinnings { get; set; }

        public int? RodeoRanking { get; set; }

        public decimal AggregateWinnings { get; set; }

        public int? WorldRanking { get; set; }

        public decimal? WorldEarnings { get; set; }

        public bool AllRidesComplete { get; set; }

        public int? WhatIfWorldRanking { get; set; }

        public decimal? WhatIfWorldEarnings { get; set; }
    }
}
