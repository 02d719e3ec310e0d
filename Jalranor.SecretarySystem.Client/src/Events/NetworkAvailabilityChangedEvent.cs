namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the network availability changes.
    /// </summary>
    public class NetworkAvailabilityChangedEvent
    {
        public NetworkAvailabilityChangedEvent(bool payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// True when the network and the server are reachable.
        /// </summary>
        public bool Payload { get; }
    }
}
