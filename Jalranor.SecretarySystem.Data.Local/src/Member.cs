using System.Collections.Generic;
using System.Linq;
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

        public virtual ICollection<TeamMember> TeamMembers { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// A copy of this member's values (keys and navigation properties included), for an edit
        /// snapshot. With skipLetters the text fields (names, city) are left unset.
        /// </summary>
        public Member Copy(bool skipLetters)
        {
            var retval = new Member();
            foreach (var property in typeof(Member).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                if (skipLetters && property.PropertyType == typeof(string))
                {
                    continue;
                }

                property.SetValue(retval, property.GetValue(this));
            }

            return retval;
        }
        #endregion
    }
}
