using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Models.Flow;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    /// <summary>
    /// Builds flow graphs from rodeo configuration and processing data
    /// </summary>
    public interface IFlowGraphBuilder
    {
        /// <summary>
        /// Build complete flow graph for a rodeo
        /// </summary>
        /// <param name="rodeoId">The rodeo to build graph for</param>
        /// <param name="eventIds">Optional list of event IDs to filter the graph to only include entries for those events</param>
        /// <param name="selectedCompetitionEventId">Optional competition event ID to highlight in the graph</param>
        /// <returns>Complete flow graph with all nodes and edges</returns>
        Task<FlowGraph> BuildGraph(int rodeoId, List<EventIds> eventIds, int? selectedCompetitionEventId = null);
    }
}
