namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a contractor is dragged between the contractor lists.
    /// </summary>
    public class ContractorDragStatusEvent
    {
        public ContractorDragStatusEvent(bool payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// True when a contractor drag starts, false when it ends.
        /// </summary>
        public bool Payload { get; }
    }
}
