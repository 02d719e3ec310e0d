using Jalranor.SecretarySystem.Client.Models.Flow;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    /// <summary>
    /// Detects warnings and issues in the flow graph
    /// </summary>
    public interface IFlowWarningService
    {
        /// <summary>
        /// Check for warnings and issues in the flow graph
        /// </summary>
        /// <param name="graph">The graph to check</param>
        /// <returns>List of warnings found</returns>
        Task<List<FlowWarning>> CheckForWarnings(FlowGraph graph);
    }
}
