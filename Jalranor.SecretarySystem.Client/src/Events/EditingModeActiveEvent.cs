namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the contestant editor starts or stops editing.
    /// </summary>
    public class EditingModeActiveEvent
    {
        public EditingModeActiveEvent(bool payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// True while the contestant editor is editing.
        /// </summary>
        public bool Payload { get; }
    }
}
