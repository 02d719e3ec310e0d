/*
 * One member's place and earnings in a standing for a rodeo season and event, with a long archive
 * key.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class StandingsModel : ZensavanModelBase
	{
        public long ArchiveStandingId { get; set; }
        public int RodeoId { get; set; }
        public int StandingId { get; set; }
        public int MemberId { get; set; }
        public int RodeoSeasonId { get; set; }
        public StandingTypeIds StandingTypeId { get; set; }
        public EventIds EventId { get; set; }
        /// <summary>
        /// Nullable, so a standing may carry neither, either or both of circuit and tour.
        /// </summary>
        public CircuitIds? CircuitId { get; set; }
        public TourIds? TourId { get; set; }
        public int Place { get; set; }
        public decimal Earnings { get; set; }
	}
}
