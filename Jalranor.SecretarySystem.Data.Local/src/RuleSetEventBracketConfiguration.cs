using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// The brackets of an event under a rule set: how many in the long go, semi and finals, and
    /// how contestants advance.
    /// </summary>
    public class RuleSetEventBracketConfiguration : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int RuleSetEventBracketConfigurationId { get; set; }

        public int RuleSetId { get; set; }

        [ForeignKey("RuleSetId")]
        public RuleSet RuleSet { get; set; }

        public EventIds EventId { get; set; }

        public bool UseBrackets { get; set; }

        public int LongGoBrackets { get; set; }

        public int SemiBrackets { get; set; }

        public int FinalsBrackets { get; set; }

        public BracketAdvanceType LongGoAdvanceType { get; set; }

        public int LongGoAdvanceTopN { get; set; }

        public int LongGoAdvanceValue { get; set; }

        public BracketAdvanceType SemiAdvanceType { get; set; }

        public int SemiAdvanceTopN { get; set; }

        public int SemiAdvanceValue { get; set; }
    }
}
