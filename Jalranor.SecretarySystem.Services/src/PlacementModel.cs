/*
 * Holds one member's placement data as settable properties with no logic; most are nullable, so an
 * unset value stays distinct from zero or false.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services
{
    public class PlacementModel
    {
        public int? TeamId { get; set; }

        /// <summary>
        /// Unlike most fields, MemberId and Position are not nullable, so they read as zero when
        /// never assigned.
        /// </summary>
        public int MemberId { get; set; }
        public int? Place { get; set; }
        public bool? IsFeatured { get; set; }
        public int Position { get; set; }
        public decimal? Winnings { get; set; }
        public decimal? TopTime { get; set; }
        public decimal? AverageTime { get; set; }
        public EventIds? EventId { get; set; }
        public TurnoutCodeIds? TurnoutCodeId { get; set; }
        public string MemberName { get; set; }
    }
}
