using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when an entry is dragged from one section or round to another.
    /// </summary>
    public class EventEntryDragDropEvent
    {
        public EventEntryDragDropEvent(List<int?> payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The source and target competition event ids of the moved entry.
        /// </summary>
        public List<int?> Payload { get; }
    }
}
