using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when another rodeo becomes the active one.
    /// </summary>
    public class RodeoChangedEvent
    {
        public RodeoChangedEvent(Rodeo payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The rodeo that is now active.
        /// </summary>
        public Rodeo Payload { get; }
    }
}
