using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A member copied into one rodeo; the same person in two rodeos gets two rows with separate
    /// ids.
    /// </summary>
    public class Member : MemberBase
    {
        #region Constructors
        #endregion

        #region Properties
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int MemberId { get; set; }

        public int RodeoId { get; set; }
        #endregion
    }
}
