/*
 * Returns the outcome of a payoff calculation: a success flag, per-ride payoffs and aggregate
 * data. It also holds purse totals and place counts for the go, the finals and the shoot-out.
 */
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PayoffCalculationResultModel
    {
        /// <summary>
        /// Both lists start empty, so a result that is never filled still has non-null collections.
        /// Success stays false until it is set.
        /// </summary>
        public PayoffCalculationResultModel()
        {
            Payoffs = new List<RideResultPayoffModel>();
            AggregateData = new List<AggregateDataPayoffModel>();
        }

        public bool Success { get; set; }
        public List<RideResultPayoffModel> Payoffs { get; set; }
        public List<AggregateDataPayoffModel> AggregateData { get; set; }
        public int RodeoId { get; set; }
        public bool UseAverage { get; set; }
        public decimal CalculatedTotalPurse { get; set; }
        public decimal CalculatedAggregateTotalPurse { get; set; }
        public bool IsFinal { get; set; }
        public decimal GoTotalPurse { get; set; }
        public decimal FinalPayoff { get; set; }
        public decimal ShootOutPayoff { get; set; }
        public int FinalPlacesCount { get; set; }
        public int GoPlacesCount { get; set; }
        public bool AggregateComplete { get; set; }
        public bool IsPayoutOverwritten { get; set; }
        public bool IsAveragePayoutOverwritten { get; set; }
    }
}
