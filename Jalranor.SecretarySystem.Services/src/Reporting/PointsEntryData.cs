/*
 * One row of a score-entry sheet. It places the row by event, performance, go, section and
 * position, then names the contestant, stock, contractor and judge role. Ride scores and time
 * penalties follow. All values are set by the builder and nothing is summed or checked here.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class PointsEntryData
    {
        public string EventName { get; set; }
        public long EventOrder { get; set; }
        public string EventType { get; set; }
        public string Performance { get; set; }

        /// <summary>
        /// GoNumber and Position are text, while CompetitionPosition and Section are integers, so
        /// they sort and compare differently.
        /// </summary>
        public string GoNumber { get; set; }
        public int CompetitionPosition { get; set; }
        public int Section { get; set; }
        public string Position { get; set; }

        public string ContestantName { get; set; }
        public string ContestantNumber { get; set; }
        public int? StockNumber { get; set; }
        public string Brand { get; set; }
        public string StockName { get; set; }
        public string ContractorInitials { get; set; }
        public string TurnoutCode { get; set; }
        public string JudgeRole { get; set; }
        public int MemberId { get; set; }
        public string ContractorName { get; set; }
        public string DeliveryType { get; set; }
        public int? TeamId { get; set; }
        public string TurnoutColor { get; set; }
        /// <summary>
        /// Left and right each have a ride and a stock value with their own subtotal or total, next
        /// to an overall TotalScore. None of them is added up here, so the caller must keep them
        /// consistent.
        /// </summary>
        public decimal? LeftRide { get; set; }
        public decimal? LeftStock { get; set; }
        public decimal? LeftSubtotal { get; set; }
        public decimal? RightRide { get; set; }
        public decimal? RightStock { get; set; }
        public decimal? RightTotal { get; set; }
        public decimal? TotalScore { get; set; }
        /// <summary>
        /// Timed values: times are nullable decimals, penalties are nullable whole numbers, and
        /// JerkDownPenalty alone is text.
        /// </summary>
        public decimal? RideTime { get; set; }
        public int? BarrierPenalty { get; set; }
        public int? FieldPenalty { get; set; }

        public string JerkDownPenalty { get; set; }
        public decimal? TotalTime { get; set; }
        public int? BarrelPenalty { get; set; }
    }
}
