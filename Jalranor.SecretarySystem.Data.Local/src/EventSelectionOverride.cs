/*
 * Gives an EventSelection a DisplayOrder value, one row per override.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class EventSelectionOverride
    {
        [Key()]
        [Display(Name = "ID")]
        public int EventSelectionOverrideId { get; set; }

        public EventSelectionIds EventSelectionID { get; set; }
        /// <summary>
        /// Names EventSelectionID with its capital D spelling; the string must match the property
        /// name exactly for the attribute to bind.
        /// </summary>
        [ForeignKey("EventSelectionID")]
        public EventSelection EventSelection { get; set; }

        public int DisplayOrder { get; set; }

    }
}
