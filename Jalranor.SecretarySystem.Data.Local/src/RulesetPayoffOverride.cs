/*
 * Overrides the payoff for one place in one event at a rodeo: each row gives a place number and
 * its amount, together with the payoff type and override payout type it applies to. ZensavanId
 * comes from the base class.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class RulesetPayoffOverride : ZensavanEntityBase
    {
        #region Constructor
        public RulesetPayoffOverride()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int RulesetPayoffOverrideId { get; set; }

        public int RodeoId { get; set; }

        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        public EventIds EventId { get; set; }

        /// <summary>
        /// EventId is an EventIds enum value used directly as the key into Event.
        /// </summary>
        [ForeignKey("EventId")]
        public Event Event { get; set; }
        public RodeoPayoffType RodeoPayoffType { get; set; }
        public OverridePayoutType OverridePayoutType { get; set; }
        public int Place { get; set; }
        public decimal PlaceAmount { get; set; }

        #endregion
    }
}
