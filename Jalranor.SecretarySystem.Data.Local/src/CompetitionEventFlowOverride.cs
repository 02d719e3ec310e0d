/*
 * Stores per-rodeo rows that describe moving entries from a source bracket position to a
 * destination position, with the advancement, fill order, placement, top-N and value settings that
 * apply to that move.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// Overrides how entries advance from one bracket position to another within a rodeo; ZensavanId
    /// comes from ZensavanEntityBase.
    /// </summary>
    public class CompetitionEventFlowOverride : ZensavanEntityBase
    {
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int CompetitionEventFlowOverrideId { get; set; }

        /// <summary>
        /// Required link to the rodeo, since the int is not nullable; FlowNumber sits between this
        /// id and its navigation and may be left empty.
        /// </summary>
        public int RodeoId { get; set; }
        public int? FlowNumber { get; set; }
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Source and destination bracket ids carry no foreign key attributes here, so they are
        /// plain numbers, and each nullable one may be left empty.
        /// </summary>
        public int? SourceBracketId { get; set; }
        public int? Position { get; set; }
        public BracketAdvanceType AdvancementType { get; set; }
        public OrderOfFillType FillOrder { get; set; }
        public PlacementType PlacementType { get; set; }
        public bool BackToBack { get; set; }
        public int AdvanceTopN { get; set; }
        public decimal AdvanceValue { get; set; }
        public int? DestinationBracketId { get; set; }
        public int? DestinationPosition { get; set; }
        public int? DestinationTotalEntries { get; set; }
        /// <summary>
        /// Nullable, so a row need not name an event.
        /// </summary>
        public EventIds? EventId { get; set; }
    }
}
