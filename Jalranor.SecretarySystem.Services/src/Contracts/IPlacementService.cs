using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for working out placings. Old competition event ids are passed alongside the event
    /// ids, so both identifier schemes have to describe the same events when this is called. The
    /// bracket and back to back flags change how the results are grouped before places are
    /// assigned.
    /// </summary>
    public interface IPlacementService
    {
        /// <summary>
        /// Calculates and applies the place to all ride results for the given data.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="oldCompetitionEventIds">The old competition ids.</param>
        /// <param name="eventIds">The event ids.</param>
        /// <param name="hasBracket">Determines if there are brackets.</param>
        /// <param name="isBackToBack">Determines if there are back to backs.</param>
        /// <returns></returns>
        Task CalculatePlacement(int rodeoId, List<int> oldCompetitionEventIds, List<EventIds> eventIds, bool hasBracket, bool isBackToBack);
    }
}
