namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a CompetitionEventFlow data object.
    /// </summary>
    public class CompetitionEventFlow : ZensavanEntityBase
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CompetitionEventFlowId { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionFlow.
        /// </summary>
        [ForeignKey("CompetitionFlowId")]
        public CompetitionFlow CompetitionFlow { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionFlowId.
        /// </summary>
        public int CompetitionFlowId { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionEvent.
        /// </summary>
        [ForeignKey("CompetitionEventId")]
        public CompetitionEvent CompetitionEvent { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionEventId.
        /// </summary>
        public int CompetitionEventId { get; set; }

        /// <summary>
        /// Gets or sets the Entries.
        /// </summary>
        public int Entries { get; set; }

        /// <summary>
        /// Gets or sets the type of child node.
        /// </summary>
        public EventFlowChildType ChildType { get; set; }
    }
}
