using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for reading and computing day money for a rodeo's events.
    /// </summary>
    public interface IDayMoneyCalculationService
    {
        /// <summary>
        /// Reads by rodeo, event and a list of competition event ids.
        /// </summary>
        Task<DayMoneyInfo> GetDayMoneyAsync(int rodeoId, EventIds eventId, List<int> competitionEventIds);
        /// <summary>
        /// Computes from a model and returns a DayMoneyInfo rather than a task with no result.
        /// </summary>
        Task<DayMoneyInfo> CalculateDayMoneyAsync(DayMoneyCalculationModel model);

        /// <summary>
        /// This method will calculate all of the DayMoneyInfo, DayMoneyGoStats and FinalsStats
        /// tables for a given rodeo. The EventId parameter (if provided) can be used to run for
        /// a single event.
        /// </summary>
        /// <param name="rodeoId">ID of the rodeo</param>
        /// <param name="eventId">Optional event ID for a single event</param>
        /// <param name="loggingTaskType">Type of task causing the day money calculation</param>
        /// <returns></returns>
        Task<string> CalculateAllCompletedPerfs(int rodeoId, EventIds eventId, LogTaskType loggingTaskType);
    }
}
