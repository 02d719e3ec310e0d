/*
 * Stores one payoff record for a ride and member. Place, payoff, ground and day money are
 * nullable, so an unset value is distinct from 0.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class PayoffModel
    {
        public int PayoffId { get; set; }
        public int RideResultId { get; set; }
        public int? CompetitionEventId { get; set; }
        public int MemberId { get; set; }
        public int? Place { get; set; }
        public decimal? PayoffMoney { get; set; }
        public decimal? GroundMoney { get; set; }
        public decimal? DayMoney { get; set; }
    }
}
