namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Fee table.
    /// </summary>
    public class Fee : EntityBase
    {
        /// <summary>
        /// Gets or sets FeeId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int FeeId { get; set; }

        /// <summary>
        /// Gets or sets RodeoId.
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Gets or sets Rodeo.
        /// </summary>
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets or sets MemberId.
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Gets ZensavanPersonId which is copied from Member.
        /// </summary>
        public int ZensavanPersonId
        {
            // Derived from the loaded Member rather than stored, so the value is only as current
            // as that navigation property.
            get
            {
                // When Member has not been loaded or attached this returns 0 instead of throwing,
                // so 0 means "unknown person", not a real id.
                if (this.Member != null)
                {
                    return this.Member.ZensavanPersonId;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets Member.
        /// </summary>
        [ForeignKey("MemberId")]
        public Member Member { get; set; }

        /// <summary>
        /// Gets or sets FeeCodeId.
        /// </summary>
        public FeeCodeIds FeeCodeId { get; set; }

        /// <summary>
        /// Gets or sets FeeType.
        /// </summary>
        [ForeignKey("FeeCodeId")]
        public FeeCode FeeType { get; set; }

        /// <summary>
        /// Gets or sets EventId.
        /// </summary>
        public EventIds EventId { get; set; }
    
        /// <summary>
        /// Gets or sets Event.
        /// </summary>
        [ForeignKey("EventId")]
        public Event Event { get; set; }

        /// <summary>
        /// Gets or sets Amount.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Gets or sets Comment.
        /// </summary>
        [StringLength(255)]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets Refunded.
        /// </summary>
        public bool Refunded { get; set; }

        /// <summary>
        /// The go type of this fee
        /// </summary>
        public GoType? GoType { get; set; }
    }
}
