using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{

    /// <summary>
    /// Contract for payoff and purse calculation and the payoff data kept for the standings report.
    /// </summary>
    public interface IPayoffCalculationService
    {
        /// <summary>
        /// The save form returns nothing, while the calculate form returns the result without
        /// saving it.
        /// </summary>
        Task CalculateAndSavePayoffForEventAsync(int rodeoId, List<int> competitionEventIds);
        Task<PayoffCalculationResultModel> CalculatePayoffForEventAsync(int rodeoId, List<int> competitionEventIds);

        Task<PayoffCalculationResultModel> CalculatePayoff(PayoffCalculationModel model);

        /// <summary>
        /// Divides the multiplier by the divider.
        /// </summary>
        decimal CalculateMultiplier(decimal multiplier, decimal divider);

        /// <summary>
        /// useAverage, hasFinals and goCount are all passed in, so the purse depends on the
        /// caller's event setup.
        /// </summary>
        decimal CalculateTotalPurse(decimal purse, RuleSetPayoffMasterModel calculatedMultiplier, decimal finalsTotalPurse, bool useAverage, bool hasFinals, int goCount);

        /// <summary>
        /// A nullable overload that takes a single competition event.
        /// </summary>
        Task CalculateAndSavePayoffForEventAsync(int? rodeoId, int? competitionEventId);

        /// <summary>
        /// Takes any number of go numbers through params.
        /// </summary>
        Task<decimal> GetUnclaimedDayMoney(EventConfiguration config, int rodeoId, EventIds eventId, params int[] goNumbers);

        /// <summary>
        /// This method updates the stored payoff data, which is used for the standings report
        /// </summary>
        /// <param name="rodeoId">The id of the rodeo that is being updated</param>
        Task UpdateStoredPayoffDataAsync(int rodeoId);

        /// <summary>
        /// This method updates the stored payoff data, which is used for the standings report
        /// </summary>
        /// <param name="rodeoId">The id of the rodeo that is being updated</param>
        /// <param name="eventId">The id of the event that is being updated</param>
        Task<bool> UpdateStoredPayoffDataAsync(int rodeoId, EventIds eventId);
    }
}
