/*
 * Groups the inputs for one day-money calculation in an event at a rodeo: purse, deduction, number
 * of paid positions, flags and the rides to place.
 */
using Jalranor.Common.Enum;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class DayMoneyCalculationModel
    {
        /// <summary>
        /// Rides starts as an empty list, so callers can add rides at once. The public setter can
        /// still replace the list or set it to null.
        /// </summary>
        public DayMoneyCalculationModel()
        {
            Rides = new List<RideModel>();
        }
        public bool IsPerf { get; set; }
        public bool IsPerfComplete { get; set; }
        public decimal DayMoneyPurse { get; set; }
        public decimal DayMoneyDeduction { get; set; }
        public int DayMoneyPayoutPositions { get; set; }
        public bool UseAverage { get; set; }
        public int RodeoId { get; set; }
        public EventIds EventId { get; set; }
        public List<RideModel> Rides { get; set; }
    }
}
