namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Circuit event configuration.
    /// </summary>
    public class CircuitEventConfiguration
    {
        /// <summary>
        /// Gets or Sets CircuitEventConfigurationId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CircuitEventConfigurationId { get; set; }

        /// <summary>
        /// Gets or Sets CircuitId.
        /// </summary>
        public CircuitIds CircuitId { get; set; }

        /// <summary>
        /// Gets or Sets circuit.
        /// </summary>
        [ForeignKey("CircuitId")]
        public Circuit Circuit { get; set; }

        /// <summary>
        /// Gets or Sets EventId.
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Gets or Sets Event.
        /// </summary>
        [ForeignKey("EventId")]
        public Event Event { get; set; }

        /// <summary>
        /// Gets or Sets if has event.
        /// </summary>
        public bool HasEvent { get; set; }
    }
}
