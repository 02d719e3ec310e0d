namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the font size setting changes.
    /// </summary>
    public class FontScaleChangedEvent
    {
        public FontScaleChangedEvent(string payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The font size setting (Small, Medium or Large).
        /// </summary>
        public string Payload { get; }
    }
}
