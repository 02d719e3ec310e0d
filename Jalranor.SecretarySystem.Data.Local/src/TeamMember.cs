/*
 * Places a member on a team for one event with a sequence number, and exposes the member's
 * ZensavanPersonId; ZensavanId comes from the base class.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class TeamMember : ZensavanEntityBase
    {
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int TeamMemberId { get; set; }

        [Required()]
        public int TeamId { get; set; }
        [ForeignKey("TeamId")]
        public virtual Team Team { get; set; }

        public int MemberId { get; set; }
        [ForeignKey("MemberId")]
        public virtual Member Member { get; set; }

        /// <summary>
        /// Has no setter, so it is read from the Member navigation each time and returns 0 when
        /// Member is null.
        /// </summary>
        public int ZensavanPersonId
        {
            get
            {
                if (Member != null)
                {
                    return Member.ZensavanPersonId;
                }
                return 0;
            }
        }
        public EventIds EventId { get; set; }

        [ForeignKey("EventId")]
        public Event Event { get; set; }
        /// <summary>
        /// Plain int; nothing here keeps it unique within a team.
        /// </summary>
        public int SequenceNumber { get; set; }
    }
}
