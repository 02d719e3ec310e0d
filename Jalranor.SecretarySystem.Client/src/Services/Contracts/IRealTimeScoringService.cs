using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Client.Services.Contracts
{
    public interface IRealTimeScoringService
    {
        /// <summary>
        /// Processes the rodeo without any lists of changed or removed entries.
        /// </summary>
        Task ProcessScores(int rodeoId);

        /// <summary>
        /// Force re-processing of specific entries that were just changed.
        /// </summary>
        Task ProcessScores(int rodeoId, List<int> changedRideResultIds, List<int> removedRideResultIds, List<int> changedEventEntryIds);
    }
}
