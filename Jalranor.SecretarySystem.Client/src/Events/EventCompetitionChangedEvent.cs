using Jalranor.SecretarySystem.Client.Models;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the event/go/performance/section selection changes.
    /// </summary>
    public class EventCompetitionChangedEvent
    {
        public EventCompetitionChangedEvent(EventCompetitionModel payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The new event, go, performance and section selection, and which part changed.
        /// </summary>
        public EventCompetitionModel Payload { get; }
    }
}
