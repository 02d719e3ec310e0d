/*
 * Holds one ride's place and its payoff, ground and day money, along with the score and time used
 * to decide whether the ride was completed.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class RideResultPayoffModel
    {
        public int RideResultId { get; set; }
        public int MemberId { get; set; }
        public int? Place { get; set; }
        public decimal? PayoffMoney { get; set; }
        public decimal? GroundMoney { get; set; }
        public decimal? DayMoney { get; set; }
        public decimal TotalScore { get; set; }
        public decimal? TotalTime { get; set; }

        /// <summary>
        /// A ride counts as completed when TotalScore is above 0 or TotalTime is above 0. A null
        /// TotalTime compares as false. So score 0 with no time is not completed, while score 0
        /// with time 5.2 is.
        /// </summary>
        public bool IsCompletedRide
        {
            get
            {
                if (TotalScore > 0)
                {
                    return true;
                }
                if (TotalTime > 0)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
