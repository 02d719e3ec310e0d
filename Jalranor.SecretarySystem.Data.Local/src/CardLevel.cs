/*
 * Lookup entity keyed by a CardLevelIds enum value, with a code of up to three characters and a
 * description of up to 100.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class CardLevel
    {
        /// <summary>
        /// The key is the enum value assigned in code, not one generated by the database.
        /// </summary>
        [Key()]
        [Display(Name = "ID")]
        public CardLevelIds CardLevelId { get; set; }

        [StringLength(3)]
        public string Code { get; set; }

        [StringLength(100)]
        public string Description { get; set; }
    }
}
