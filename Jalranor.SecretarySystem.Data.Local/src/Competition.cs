namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a Competition data object.
    /// </summary>
    public class Competition : ZensavanEntityBase
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CompetitionId { get; set; }

        /// <summary>
        /// Gets or sets the RodeoId.
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Gets or sets the Rodeo.
        /// </summary>
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionType.
        /// </summary>
        public CompetitionType CompetitionType { get; set; }

        /// <summary>
        /// Gets or sets the description of the competition.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the sequence number of the competition.
        /// </summary>
        public Decimal SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the value of the Competition Number.
        /// </summary>
        [StringLength(10)]
        public string CompetitionNumber { get; set; }

        /// <summary>
        /// Gets or sets the start date of the competition day.
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionEvents.
        /// </summary>
        public virtual List<CompetitionEvent> CompetitionEvents { get; set; }
    }
}
