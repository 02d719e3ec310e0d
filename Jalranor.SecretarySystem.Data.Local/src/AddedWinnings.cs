using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// Money added to a member's winnings at a rodeo outside the payoff (appearance fees and the
    /// like).
    /// </summary>
    public class AddedWinnings : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AddedWinningsId { get; set; }

        public int RodeoId { get; set; }

        public AddedWinningsType AddedWinningsTypeId { get; set; }

        public EventIds? EventId { get; set; }

        public int? MemberId { get; set; }

        public decimal Amount { get; set; }
    }
}
