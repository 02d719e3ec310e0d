/*
 * Lookup entity keyed by a CircuitIds enum value, with a code of up to five characters and a name
 * of up to 100.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class Circuit
    {
        /// <summary>
        /// Key values come from the enum in code rather than from the database.
        /// </summary>
        [Key()]
        [Display(Name = "ID")]
        public CircuitIds CircuitId { get; set; }

        [StringLength(5)]
        public string Code { get; set; }

        [StringLength(100)]
        public string Name { get; set; }
    }
}
