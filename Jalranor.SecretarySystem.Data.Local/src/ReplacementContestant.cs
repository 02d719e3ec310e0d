using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A member of a rodeo who may be used as a replacement contestant.
    /// </summary>
    public class ReplacementContestant : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ReplacementContestantId { get; set; }

        public int RodeoId { get; set; }

        public int MemberId { get; set; }

        [ForeignKey("MemberId")]
        public Member Member { get; set; }
    }
}
