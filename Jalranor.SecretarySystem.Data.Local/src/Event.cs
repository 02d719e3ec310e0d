namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Event Table.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Gets or sets EventId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public EventIds EventId { get; set; }

        /// <summary>
        /// Gets or sets Organization.
        /// </summary>
        public OrganizationIds? OrganizationId { get; set; }

        /// <summary>
        /// Gets or Sets the easily configurable information about an Event.
        /// </summary>
        [Display(Name = "Event Type")]
        public EventType EventType { get; set; }

        /// <summary>
        /// Gets or Sets the easily configurable information about an Event Animal Type.
        /// </summary>
        [Display(Name = "Animal Type")]
        public AnimalTypeIds AnimalType { get; set; }

        /// <summary>
        /// Gets or sets Code.
        /// </summary>
        [StringLength(20)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets Display Order.
        /// </summary>
        public int DisplayOrder { get; set; }
  }
}
