/*
 * One competition of a rodeo: its type, description, a decimal SequenceNumber, a string
 * CompetitionNumber and a nullable start date.
 */
using System;

using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CompetitionModel : ZensavanModelBase
    {
        public int CompetitionId { get; set; }
        public int RodeoId { get; set; }
        public CompetitionType CompetitionType { get; set; }
        public string Description { get; set; }
        public decimal SequenceNumber { get; set; }
        public string CompetitionNumber { get; set; }

        public DateTime? StartDate { get; set; }
    }
}
