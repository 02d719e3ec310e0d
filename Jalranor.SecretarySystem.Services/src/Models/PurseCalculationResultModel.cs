/*
 * Holds the outputs of a purse calculation, from entry fees and deductions through the total,
 * final and shoot-out purses and their per-man values. There is no constructor, so
 * EligibleMemberIdsWithRide and DayMoneyCalculation are null until assigned.
 */
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PurseCalculationResultModel
    {
        public decimal Purse { get; set; }
        public decimal DayMoneyForAverage { get; set; }
        public decimal DayMoneyForTotal { get; set; }
        public List<int> EligibleMemberIdsWithRide { get; set; }
        public DayMoneyCalculationModel DayMoneyCalculation { get; set; }
        public decimal EntryFees { get; set; }
        public decimal DeductionPercent { get; set; }
        public decimal DeductionAmount { get; set; }
        public decimal TotalLessPercent { get; set; }
        public decimal SponsorPurse { get; set; }
        public decimal TotalPayout { get; set; }
        public decimal FinalPurse { get; set; }
        public decimal ShootOutPurse { get; set; }
        public int ShootOutCount { get; set; }
        public decimal TotalPayoutPerMan { get; set; }
        public decimal FinalPursePerMan { get; set; }
        public int MembersPerTeam { get; set; }
    }
}
