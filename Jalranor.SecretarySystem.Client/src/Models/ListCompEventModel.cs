using Jalranor.Common.Enum;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Models
{
    /// <summary>
    /// A competition event listing, looked up by ZensavanId when describing moves. No change
    /// notification is raised.
    /// </summary>
    public class ListCompEventModel
    {
        public int CompetitionEventId { get; set; }
        public EventIds EventId { get; set; }
        public int CompetitionId { get; set; }
        public int CompetitionNumber { get; set; }
        public int GoNumber { get; set; }
        public string Description { get; set; }
        public List<int> GoPositions { get; set; }
        public List<int> ZensavanPersonIds { get; set; }
        public int ZensavanId { get; set; }
    }
}
