/*
 * Ties a person and contestant number in a rodeo to a nullable event.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class PlacementModel : ZensavanModelBase
    {
        public int ContestantNumber { get; set; }
        public int RodeoId { get; set; }
        public ZensavanEventIds? EventId { get; set; }
        public int PersonId { get; set; }
    }
}
