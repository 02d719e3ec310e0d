/*
 * Lookup of standing types keyed by StandingTypeIds, with a name, a sort order, an active flag and
 * whether to show a rodeo count.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class StandingType
    {
        public StandingType()
        {
        }

        /// <summary>
        /// Stored in a column named ID, so the property name and the column name differ.
        /// </summary>
        [Key()]
        [Column("ID")]
        public StandingTypeIds StandingTypeId { get; set; }

        [StringLength(50)]
        public string Name { get; set; }

        public bool ShowRodeoCount { get; set; }

        /// <summary>
        /// Plain int; nothing here enforces unique sort values.
        /// </summary>
        public int SortOrder { get; set; }

        public bool IsActive { get; set; }
    }
}
