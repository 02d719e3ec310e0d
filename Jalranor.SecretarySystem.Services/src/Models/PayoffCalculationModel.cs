/*
 * Gathers what a payoff calculation for one event needs and produces. That includes rule-set
 * places, amounts and multipliers, the rides to pay, purse and day-money figures, and aggregate
 * data. It also carries the flags that steer the calculation: average use, finals, go type,
 * completion state and overwritten payouts.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PayoffCalculationModel
    {
        /// <summary>
        /// Creates every list and nested object up front, so callers can add to them without null
        /// checks. DayMoney and AggregatePayoffAmounts are not set here and stay null until
        /// assigned.
        /// </summary>
        public PayoffCalculationModel()
        {
            PayoffPlaces = new List<RuleSetPayoffPlacesModel>();
            PayoffAmounts = new List<RuleSetPayoffAmountModel>();
            Rides = new List<RideResultPayoffModel>();
            Purse = new PurseCalculationResultModel();
            DayMoneyPayoffs = new DayMoneyInfo();
            AggregateData = new List<AggregateDataPayoffModel>();
            AggregatePayoffMaster = new RuleSetPayoffMasterModel();
            PayoffMaster = new RuleSetPayoffMasterModel();
        }

        /// <summary>
        /// The two master objects are separate instances, so changing one does not change the
        /// other. Both start with all values at zero.
        /// </summary>
        public RuleSetPayoffMasterModel AggregatePayoffMaster { get; set; }
        public RuleSetPayoffMasterModel PayoffMaster { get; set; }
        public int RodeoId { get; set; }
        public EventIds EventId { get; set; }
        public bool IsTimedEvent { get; set; }
        public bool UseAverage { get; set; }
        public bool Finals { get; set; }
        public int GoCount { get; set; }
        public int ShootOutCount { get; set; }
        public int InitialEntries { get; set; }
        public int PaidEntries { get; set; }
        public List<RuleSetPayoffPlacesModel> PayoffPlaces { get; set; }
        public List<RuleSetPayoffAmountModel> PayoffAmounts { get; set; }
        public List<RideResultPayoffModel> Rides { get; set; }
        public PurseCalculationResultModel Purse { get; set; }
        /// <summary>
        /// Unlike DayMoneyPayoffs, this is not created by the constructor and is null until a
        /// caller assigns it.
        /// </summary>
        public DayMoneyCalculationModel DayMoney { get; set; }
        public decimal CalculatedTotalPurse { get; set; }
        public decimal CalculatedTotalPursePerMan { get; set; }
        public bool AllRidesComplete { get; set; }
        public bool IsRodeoComplete { get; set; }
        public bool GroundMoneyIncludedInChampionshipPoints { get; set; }
        public bool NoRideDeferGroundMoney { get; set; }
        public List<AggregateDataPayoffModel> AggregateData { get; set; }
        public int GoNumber { get; set; }
        public bool CalculateAverage { get; set; }
        public GoType GoType { get; set; }
        public decimal UnclaimedDayMoney { get; set; }
        public DayMoneyInfo DayMoneyPayoffs { get; set; }
        public bool UnclaimedDayMoneyGoesInAverage { get; set; }
        public decimal CalculatedAggregateTotalPurse { get; set; }
        public decimal CalculatedAggregateTotalPursePerMan { get; set; }
        public decimal CalculatedFinalTotalPurse { get; set; }
        public decimal CalculatedFinalTotalPursePerMan { get; set; }
        public int PlacesCount { get; set; }
        /// <summary>
        /// This list has no initializer, unlike PayoffAmounts, so it must be assigned before use.
        /// </summary>
        public List<RuleSetPayoffAmountModel> AggregatePayoffAmounts { get; set; }
        public bool AggregateComplete { get; set; }
        public bool IsPayoutOverwritten { get; set; }
        public bool IsAveragePayoutOverwritten { get; set; }
    }
}
