/*
 * Describes one competition event for a turnout list: its ids, competition number, go number and
 * description, plus the attached go positions and person ids. The lists have no initializer, so
 * they are null until assigned.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class TurnoutListCompEventModel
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
