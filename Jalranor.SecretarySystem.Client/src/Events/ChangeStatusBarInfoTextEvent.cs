namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a screen has information to show in the status bar.
    /// </summary>
    public class ChangeStatusBarInfoTextEvent
    {
        public ChangeStatusBarInfoTextEvent(string payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The text the status bar shows as information.
        /// </summary>
        public string Payload { get; }
    }
}
