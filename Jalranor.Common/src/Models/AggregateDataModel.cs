/*
 * One member's aggregate record in one event of a rodeo: SummaryScore with the number of scores
 * behind it, payoff money, nullable ground money and place, and flags for eligibility and
 * completion.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class AggregateDataModel : ZensavanModelBase
    {
        public long ArchiveAggregateDataId { get; set; }
        public int RodeoId { get; set; }
        public int AggregateDataId { get; set; }
        public EventIds EventId { get; set; }
        public int MemberId { get; set; }
        public decimal SummaryScore { get; set; }
        public int NumberScores { get; set; }
        public decimal PayoffMoney { get; set; }
        public decimal? GroundMoney { get; set; }
        public int? Place { get; set; }
        public bool EligibleForAggregate { get; set; }
        public bool AggregateComplete { get; set; }
    }
}
