/*
 * Maps one standing row that ties a member and a rodeo season to a standing type and an event,
 * with a place and earnings. The rodeo, circuit and tour columns are optional.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A member's place and earnings in a standing (world, circuit, tour) for a season and event.
    /// </summary>
    public class Standing : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int StandingId { get; set; }

        /// <summary>
        /// Nullable, so a standing can be stored without a rodeo.
        /// </summary>
        public int? RodeoId { get; set; }

        public int MemberId { get; set; }

        [ForeignKey("MemberId")]
        public Member Member { get; set; }

        public int RodeoSeasonId { get; set; }

        [ForeignKey("RodeoSeasonId")]
        public RodeoSeason RodeoSeason { get; set; }

        public StandingTypeIds StandingTypeId { get; set; }

        public EventIds EventId { get; set; }

        /// <summary>
        /// CircuitId and TourId are both nullable, so a row may carry either, both or neither.
        /// </summary>
        public CircuitIds? CircuitId { get; set; }

        public TourIds? TourId { get; set; }

        public int Place { get; set; }

        public decimal Earnings { get; set; }
    }
}
