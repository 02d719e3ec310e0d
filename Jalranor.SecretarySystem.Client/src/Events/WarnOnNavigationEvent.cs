using Jalranor.SecretarySystem.Client.Models;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a screen starts or stops warning before the user navigates away.
    /// </summary>
    public class WarnOnNavigationEvent
    {
        public WarnOnNavigationEvent(WarnOnNavigationModel payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// Whether to warn or block when leaving the screen, and the text to show.
        /// </summary>
        public WarnOnNavigationModel Payload { get; }
    }
}
