using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for working out the payoff purse of a rodeo, either for every event at once or for
    /// one event. It also gives the fee and day money figures those calculations draw on.
    /// </summary>
    public interface IPayoffPurseCalculationService
    {
        /// <summary>
        /// Method to retrieve payoff purse amount by event.
        /// </summary>
        /// <param name="rodeoId">rodeo id.</param>
        /// <returns>payoff purse amount.</returns>
        Task<Dictionary<EventIds, PurseCalculationResultModel>> GetPayoffPurseAsync(int rodeoId);

        /// <summary>
        /// Method to retrieve payoff purse amount for the given event.
        /// </summary>
        /// <param name="rodeoId">rodeo id.</param>
        /// <param name="eventId">event id.</param>
        /// <returns>payoff purse calculation model.</returns>
        Task<PurseCalculationResultModel> GetPayoffPurseAsync(int rodeoId, EventIds eventId);

        /// <summary>
        /// Calculate payoff purse.
        /// </summary>
        /// <param name="model">PurseCalculationModel.</param>
        /// <returns>PurseCalculationResultModel.</returns>
        PurseCalculationResultModel CalculatePayoffPurse(PurseCalculationModel model);

        /// <summary>
        /// Returns fee details only for the events passed in. An empty event list gives nothing to
        /// look up.
        /// </summary>
        Task<List<EventFeeDetailModel>> GetFeeDetailForEvents(int rodeoId, IList<EventIds> events); 
        /// <summary>
        /// Returns the day money data for a single event of the rodeo, as opposed to the
        /// whole-rodeo list returned by GetDayMoneyData.
        /// </summary>
        Task<RecapDayMoneyData> GetDayMoneyDataByEvent(int rodeoId, EventIds eventid);

        /// <summary>
        /// Gets DayMoneyDate List that is all <see cref="EventIds"/> and filters out those with
        /// no entries. As per the init value of DayMoneyAmount being 0.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <returns></returns>
        Task<List<RecapDayMoneyData>> GetDayMoneyData(int rodeoId);
    }
}
