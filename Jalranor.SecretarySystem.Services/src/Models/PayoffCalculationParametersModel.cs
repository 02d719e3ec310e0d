/*
 * Identifies the event, competition, go, go position and bracket that a payoff calculation runs
 * for. It also carries flags for whether all rides are complete and whether the payout was
 * overwritten. BracketNumber is nullable, so having no bracket is distinct from bracket 0.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PayoffCalculationParametersModel
    {
        public int RodeoId { get; set; }
        public EventIds EventId { get; set; }
        public int CompetitionEventId { get; set; }
        public int OriginalCompetitionEventId { get; set; }
        public CompetitionType CompetitionType { get; set; }
        public int GoNumber { get; set; }
        public GoType GoType { get; set; }
        public int GoPosition { get; set; }
        public int? BracketNumber { get; set; }
        public EventType EventType { get; set; }
        public bool AllRidesComplete { get; set; }
        public bool IsPayoutOverwritten { get; set; }
    }
}
