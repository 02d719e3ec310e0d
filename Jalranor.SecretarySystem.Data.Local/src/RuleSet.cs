using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A downloaded rule set (type and version) that a rodeo, its go position defaults and its
    /// bracket configurations belong to. Stored as RuleSetVersion: a table named dbo.RuleSet is
    /// what PostAs400Conversion reads as a legacy database still to be converted.
    /// </summary>
    [Table("RuleSetVersion")]
    public class RuleSet : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int RuleSetId { get; set; }

        public RuleSetType RuleSetType { get; set; }

        public int Version { get; set; }

        [StringLength(255)]
        public string Description { get; set; }
    }
}
