namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Represents a FeeCode data object.
    /// </summary>
    public class FeeCode
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public FeeCodeIds FeeCodeId { get; set; }

        /// <summary>
        /// Gets or sets Code.
        /// </summary>
        [StringLength(10)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the boolean indicating rodeo level or not.
        /// </summary>
        public bool RodeoLevel { get; set; }

        /// <summary>
        /// Gets or sets the boolean indicating if the fee should show up in some payoff reports.
        /// </summary>
        public bool IncludeInPayoff { get; set; }
  }
}
