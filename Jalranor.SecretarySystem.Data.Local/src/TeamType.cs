namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Represents a TeamType data object.
    /// </summary>
    public class TeamType
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public TeamTypeIds TeamTypeId { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }
    }
}
