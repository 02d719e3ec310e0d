using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public partial class StandingsService : ServiceBase, IStandingsService
    {
    }

    public class AddedWinningsStandings
    {
        /// <summary>
        /// Parameterless constructor lets serializers and binders create the record and fill both
        /// properties afterwards.
        /// </summary>
        public AddedWinningsStandings() { }
        /// <summary>
        /// Pairs a member id with an amount; neither value is checked here.
        /// </summary>
        public AddedWinningsStandings(int memberId, decimal amount)
        {
            this.MemberId = memberId;
            this.Amount = amount;
        }
        public int MemberId { get; set; }
        public decimal Amount { get; set; }
    }

}
