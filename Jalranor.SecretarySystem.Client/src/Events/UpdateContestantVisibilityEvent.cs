namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the contestant editor is to be shown or hidden.
    /// </summary>
    public class UpdateContestantVisibilityEvent
    {
        public UpdateContestantVisibilityEvent(bool payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// True to show the contestant editor, false to hide it.
        /// </summary>
        public bool Payload { get; }
    }
}
