using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A person of the master list, shared across rodeos (contract personnel are picked from it).
    /// </summary>
    public class MemberMaster : MemberBase
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int MemberMasterId { get; set; }
    }
}
