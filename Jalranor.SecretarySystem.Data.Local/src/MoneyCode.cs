namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Money Code.
    /// </summary>
    public class MoneyCode
    {
        /// <summary>
        /// Gets or Sets MoneyCodeId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public MoneyCodeIds MoneyCodeId { get; set; }

        /// <summary>
        /// Gets or Sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }
    }
}
