/*
 * Maps one default go position for a rule set, event, competition type, go type and go sequence:
 * the position, and how it is placed as a place type with a value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// The default position of a go of an event under a rule set.
    /// </summary>
    public class RuleSetGoPositionDefault : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int RuleSetGoPositionDefaultId { get; set; }

        /// <summary>
        /// RuleSetId is the key column that the RuleSet navigation below is bound to through
        /// ForeignKey.
        /// </summary>
        public int RuleSetId { get; set; }

        [ForeignKey("RuleSetId")]
        public RuleSet RuleSet { get; set; }

        public EventIds EventId { get; set; }

        public CompetitionType CompetitionType { get; set; }

        public GoType GoType { get; set; }

        public int GoSequenceNumber { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// The property holds the PositionPlaceType enum value itself, and is read together with
        /// PositionPlaceValue.
        /// </summary>
        public PositionPlaceType PositionPlaceTypeId { get; set; }

        public int PositionPlaceValue { get; set; }
    }
}
