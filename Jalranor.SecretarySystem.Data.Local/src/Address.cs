/*
 * Entity mapping of a postal address row: an identity key, text fields capped by StringLength, and
 * optional state and country ids, each tied through ForeignKey to its navigation property.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A postal address of a member (Address, HometownAddress), a rodeo or an organization.
    /// </summary>
    public class Address
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AddressId { get; set; }

        [StringLength(100)]
        public string AddressLine1 { get; set; }

        [StringLength(100)]
        public string AddressLine2 { get; set; }

        [StringLength(100)]
        public string City { get; set; }

        [StringLength(100)]
        public string County { get; set; }

        /// <summary>
        /// Nullable, so an address can carry no state; the State navigation then has no row to
        /// load.
        /// </summary>
        public StateIds? StateId { get; set; }

        [ForeignKey("StateId")]
        public State State { get; set; }

        [StringLength(20)]
        public string PostalCode { get; set; }

        /// <summary>
        /// Nullable like StateId, so an address can carry no country.
        /// </summary>
        public CountryIds? CountryId { get; set; }

        [ForeignKey("CountryId")]
        public Country Country { get; set; }
    }
}
