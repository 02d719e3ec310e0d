/*
 * Entity mapping of one member's aggregate result in one event of a rodeo, keyed by an identity
 * id. MemberId is tied to Member through ForeignKey, while RodeoId and EventId are plain columns
 * with no navigation property.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A member's aggregate (average) result in one event of a rodeo: summed score, number of
    /// scores, place and money.
    /// </summary>
    public class AggregateData : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AggregateDataId { get; set; }

        public int RodeoId { get; set; }

        public EventIds EventId { get; set; }

        public int MemberId { get; set; }

        [ForeignKey("MemberId")]
        public Member Member { get; set; }

        public decimal SummaryScore { get; set; }

        public int NumberScores { get; set; }

        public decimal PayoffMoney { get; set; }

        /// <summary>
        /// Nullable, unlike PayoffMoney and WhatIfMoney, so a row can hold no ground money.
        /// </summary>
        public decimal? GroundMoney { get; set; }

        public decimal WhatIfMoney { get; set; }

        /// <summary>
        /// Nullable, so a row can exist before any place is set.
        /// </summary>
        public int? Place { get; set; }

        public bool EligibleForAggregate { get; set; }

        public bool AggregateComplete { get; set; }
    }
}
