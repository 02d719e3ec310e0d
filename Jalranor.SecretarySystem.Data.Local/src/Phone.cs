/*
 * Maps a phone number row of a rodeo. The row points at its rodeo only through RodeoId, with no
 * navigation property, and keeps the number as text of up to 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A phone number of a rodeo (Rodeo.MainPhone).
    /// </summary>
    public class Phone : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PhoneId { get; set; }

        public int RodeoId { get; set; }

        /// <summary>
        /// StringLength caps the stored text at 50 characters.
        /// </summary>
        [StringLength(50)]
        public string PhoneNumber { get; set; }

        public PhoneType PhoneType { get; set; }
    }
}
