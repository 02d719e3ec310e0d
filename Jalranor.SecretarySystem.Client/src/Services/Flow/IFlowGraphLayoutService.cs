using Jalranor.SecretarySystem.Client.Models.Flow;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    /// <summary>
    /// Calculates layout for flow graph nodes and edges
    /// </summary>
    public interface IFlowGraphLayoutService
    {
        /// <summary>
        /// Calculate layout positions for all nodes and edges in the graph
        /// </summary>
        /// <param name="graph">The graph to layout</param>
        void LayoutGraph(FlowGraph graph);
    }
}
