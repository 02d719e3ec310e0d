/*
 * Links a standing type to an event, one row per pairing.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class StandingTypeEvent
    {
        /// <summary>
        /// Rows are keyed by this generated id rather than by the pair, so this class alone does
        /// not stop the same pair being stored twice.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int StandingTypeEventId { get; set; }

        public StandingTypeIds StandingTypeId { get; set; }
        [ForeignKey("StandingTypeId")]
        public StandingType StandingType { get; set; }

        public EventIds EventId { get; set; }
        [ForeignKey("EventId")]
        public Event Event { get; set; }

    }
}
