/*
 * Records a payment against a member at a rodeo, with its type, method, amounts, optional check
 * number and links to an associated payment or fee. It also exposes the member's ZensavanPersonId
 * through a read-only property that depends on the Member navigation being loaded.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class Payment : EntityBase
    {
        #region Constructors
        #endregion

        #region Properties
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int PaymentId { get; set; }

        public int RodeoId { get; set; }
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        public int MemberId { get; set; }
        [ForeignKey("MemberId")]
        public Member Member { get; set; }

        public PaymentType PaymentType { get; set; }

        public PaymentMethodType PaymentMethod { get; set; }

        public decimal Amount { get; set; }
        public decimal CashBack { get; set; }

        [StringLength(255)]
        public string Comment { get; set; }

        public decimal CashOnly { get; set; }
        /// <summary>
        /// The associated payment and fee ids carry no foreign key attributes, so they are stored
        /// as plain nullable numbers.
        /// </summary>
        public int? AssociatedPaymentId { get; set; }

        public bool? FeeRefundOverridden { get; set; }

        public int? CheckNumber { get; set; }

        public int? AssociatedFeeId { get; set; }
        /// <summary>
        /// Has no setter, so it is computed on each read from the Member navigation; when Member is
        /// null, for example because it was not loaded, it returns 0 rather than throwing.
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

        /// <summary>
        /// Not mapped, so it is never saved or loaded and starts at 0 on each instance.
        /// </summary>
        [NotMapped]
        public int DisplayOrder { get; set; }
        #endregion
    }
}
