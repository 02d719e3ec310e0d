using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A member's entry in one event of a rodeo under a contestant number.
    /// </summary>
    public class ContestantEvent : ZensavanEntityBase
    {
        #region Properties
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ContestantEventId { get; set; }

        public int RodeoId { get; set; }

        public int MemberId { get; set; }

        [ForeignKey("MemberId")]
        public Member Member { get; set; }

        public EventIds? EventId { get; set; }

        [ForeignKey("EventId")]
        public Event Event { get; set; }

        public int ContestantNumber { get; set; }

        public int GoNumber { get; set; }

        public decimal? Score { get; set; }

        public bool? Unofficial { get; set; }

        /// <summary>
        /// The member's world standings earnings for the event when the rodeo started; the media
        /// reports order contestants by it.
        /// </summary>
        public decimal InitialWorldEarnings { get; set; }

        /// <summary>
        /// Gets the contestant number with the member's name, for messages. Not stored.
        /// </summary>
        [NotMapped]
        public string ContestantNumberName
        {
            get
            {
                if (this.Member == null)
                {
                    return this.ContestantNumber.ToString();
                }

                return $"{this.ContestantNumber} - {this.Member.GetName()}";
            }
        }

        /// <summary>
        /// The member's fields below are filled only by the replacement lists; they are not
        /// stored.
        /// </summary>
        [NotMapped]
        public CardLevelIds? CardLevelId { get; set; }

        [NotMapped]
        public CardTypeIds CardTypeId { get; set; }

        [NotMapped]
        public string FirstName { get; set; }

        [NotMapped]
        public string LastName { get; set; }

        [NotMapped]
        public string CardFirstName { get; set; }

        [NotMapped]
        public string CardLastName { get; set; }
        #endregion
    }
}
