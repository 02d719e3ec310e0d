using Jalranor.SecretarySystem.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    /// <summary>
    /// Service for manually overriding flow advancement/qualification decisions
    /// </summary>
    public interface IFlowManualOverrideService
    {
        /// <summary>
        /// Force-move contestants from one competition event to another,
        /// recalculating placements in the source and overriding in the target
        /// </summary>
        Task<ServiceResponse> MoveContestants(int rodeoId, List<int> memberIds,
            int sourceCompetitionEventId, int targetCompetitionEventId, int? teamId = null);

        /// <summary>
        /// Get a detailed explanation of how a contestant's placement was determined
        /// </summary>
        Task<string> ExplainAdvancement(int rodeoId, int memberId, int competitionEventId);

        /// <summary>
        /// Get a summary of how placements were determined for an entire event
        /// </summary>
        Task<string> ExplainEventAdvancement(int rodeoId, int competitionEventId);
    }
}
