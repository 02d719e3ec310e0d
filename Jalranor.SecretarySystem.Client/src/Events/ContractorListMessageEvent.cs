namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a contractor list has a message for the contractor screen to show.
    /// </summary>
    public class ContractorListMessageEvent
    {
        public ContractorListMessageEvent(string payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The message to show.
        /// </summary>
        public string Payload { get; }
    }
}
