namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a screen changes the main window's title.
    /// </summary>
    public class TitleChangedEvent
    {
        public TitleChangedEvent(string payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The new window title.
        /// </summary>
        public string Payload { get; }
    }
}
