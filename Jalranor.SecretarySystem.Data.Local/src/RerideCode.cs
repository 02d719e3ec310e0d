namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Reride Code Table.
    /// </summary>
    public class RerideCode
    {
        /// <summary>
        /// Gets or sets RerideCodeId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public RerideCodeIds RerideCodeId { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        [StringLength(50)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets Code.
        /// </summary>
        [StringLength(20)]
        public string Code { get; set; }
    }
}
