/*
 * Holds one ride's result for payoff work: score, optional time and place, member, competition
 * event and day-money eligibility.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class RideModel
    {
        public int RideResultId { get; set; }
        public decimal? TotalTime { get; set; }
        public decimal TotalScore { get; set; }
        public int MemberId { get; set; }
        public int? CompetitionEventId { get; set; }
        public bool IsEligibleForDayMoney { get; set; }
        public int? Place { get; set; }
    }
}
