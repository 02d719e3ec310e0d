/*
 * Plain data holder describing one competition within a rodeo: its type, ordering values, go
 * number and optional start date.
 */
using Jalranor.Common.Enum;
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class CompetitionModel
    {
        public int CompetitionId { get; set; }
        public int RodeoId { get; set; }
        public CompetitionType CompetitionType { get; set; }
        /// <summary>
        /// These length limits take effect only where data-annotation validation is run: 100
        /// characters here and 10 for CompetitionNumber.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }
        public decimal SequenceNumber { get; set; }
        [StringLength(10)]
        public string CompetitionNumber { get; set; }
        public DateTime? StartDate { get; set; }
        public int GoNumber { get; set; }
    }
}
