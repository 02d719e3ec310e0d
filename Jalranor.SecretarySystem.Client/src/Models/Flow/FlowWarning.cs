namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// A problem found in a flow graph; NodeId names the node it is about, when there is one.
    /// </summary>
    public class FlowWarning
    {
        public string Message { get; set; }

        public FlowWarningSeverity Severity { get; set; }

        public string NodeId { get; set; }
    }
}
