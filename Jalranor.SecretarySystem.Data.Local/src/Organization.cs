namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Organization table.
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// Gets or sets OrganizationId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public OrganizationIds OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets Code.
        /// </summary>
        [StringLength(20)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets AddressId.
        /// </summary>
        public int? AddressId { get; set; }
  }
}
