namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Payment option.
    /// </summary>
    public class PaymentOption
    {
        /// <summary>
        /// Gets or Sets PaymentOptionId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public PaymentOptionIds PaymentOptionId { get; set; }

        /// <summary>
        /// Gets or Sets Code.
        /// </summary>
        [StringLength(20)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or Sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }
    }
}
