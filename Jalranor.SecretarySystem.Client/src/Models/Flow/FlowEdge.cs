namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// An advancement from one node to another under a rule, with its line in the drawn graph.
    /// </summary>
    public class FlowEdge
    {
        /// <summary>
        /// "{flowId}_{source}_{target}", or "override_{overrideId}_{source}_{target}" for a flow
        /// override.
        /// </summary>
        public string EdgeId { get; set; }

        public string SourceNodeId { get; set; }

        public string TargetNodeId { get; set; }

        public string SourceTitle { get; set; }

        public string TargetTitle { get; set; }

        public FlowRule Rule { get; set; }

        public string DisplayLabel { get; set; }

        /// <summary>
        /// Ends of the drawn line and its path, set by the layout.
        /// </summary>
        public double StartX { get; set; }

        public double StartY { get; set; }

        public double EndX { get; set; }

        public double EndY { get; set; }

        public string PathData { get; set; }
    }
}
