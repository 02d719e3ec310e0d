/*
 * Collects the inputs for a purse calculation: entry fees, contestant count, committee,
 * compensation and sponsor money, deductions, team size, finals and shoot-out settings, deferral
 * and day-money information.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PurseCalculationModel
    {
        /// <summary>
        /// Only DayMoneyInfo is created here, so it is non-null after construction unless it is
        /// replaced.
        /// </summary>
        public PurseCalculationModel()
        {
            DayMoneyInfo = new DayMoneyInfo();
        }

        public decimal EntryFees { get; set; }
        public int Contestants { get; set; }
        public decimal CommitteePurse { get; set; }
        public decimal AdditionalCompensation { get; set; }
        public decimal DeductionPercent { get; set; }
        public decimal SponsorPurse { get; set; }
        public DayMoneyInfo DayMoneyInfo { get; set; }
        public decimal TurnoutDeductions { get; set; }
        public bool IsTeamEvent { get; set; }
        public int MembersPerTeam { get; set; }
        public FinalType FinalsFlag { get; set; }
        public decimal FinalsPayoutFactor { get; set; }
        public decimal FinalsAmount { get; set; }
        public decimal ShootOutAmount { get; set; }
        public int ShootOutCount { get; set; }
        public bool PayoutDeferred { get; set; }
    }
}
