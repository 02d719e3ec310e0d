namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a popup's content reports that its work is done.
    /// </summary>
    public class PopupDoneEvent
    {
        public PopupDoneEvent(bool payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// True when the popup's work is done.
        /// </summary>
        public bool Payload { get; }
    }
}
