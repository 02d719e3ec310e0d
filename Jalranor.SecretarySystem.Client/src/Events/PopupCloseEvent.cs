namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a popup's content asks the dialog hosting it to close.
    /// </summary>
    public class PopupCloseEvent
    {
        public PopupCloseEvent(bool payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// True when the popup's work was done.
        /// </summary>
        public bool Payload { get; }
    }
}
