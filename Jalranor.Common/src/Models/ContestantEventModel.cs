/*
 * Ties a person and contestant number to a rodeo, with a nullable event and a nullable unofficial
 * flag.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ContestantEventModel : ZensavanModelBase
    {
        public int ContestantEventId { get; set; }
        public int ContestantNumber { get; set; }
        public int RodeoId { get; set; }
        public ZensavanEventIds? EventId { get; set; }
        public int PersonId { get; set; }
        public bool? Unofficial { get; set; }
    }
}
