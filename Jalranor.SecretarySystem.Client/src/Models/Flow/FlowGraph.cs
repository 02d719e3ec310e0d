using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// The flow of one event of a rodeo: a node per competition event, an edge per advancement
    /// from one to another, and the warnings found in it.
    /// </summary>
    public class FlowGraph
    {
        public int RodeoId { get; set; }

        public int EventId { get; set; }

        public List<FlowNode> Nodes { get; set; } = new List<FlowNode>();

        public List<FlowEdge> Edges { get; set; } = new List<FlowEdge>();

        public List<FlowWarning> Warnings { get; set; } = new List<FlowWarning>();
    }
}
