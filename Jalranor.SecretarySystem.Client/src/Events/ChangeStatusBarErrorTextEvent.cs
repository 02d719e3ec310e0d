namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a screen has an error to show in the status bar.
    /// </summary>
    public class ChangeStatusBarErrorTextEvent
    {
        public ChangeStatusBarErrorTextEvent(string payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The text the status bar shows as its alert.
        /// </summary>
        public string Payload { get; }
    }
}
