/*
 * Ways a payment can be made. Each Display name carries the keyboard shortcut, as in "Cash
 * (Ctrl-C)", while the matching Description holds the plain text "Cash".
 */
#region

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Payment Method Types
    /// </summary>
    public enum PaymentMethodType
    {
        [Description("")] None = 0,

        [Display(Name = "Personal Check (Ctrl-P)")]
        [Description("Personal Check")]
        PersonalCheck = 1,

        /// <summary>
        /// PrizeMoneyCheck has no Display or Description attribute, and neither do Credit through
        /// ConvertedFeeWithPrefill, so a lookup by either attribute finds nothing for them.
        /// </summary>
        PrizeMoneyCheck = 2,

        [Display(Name = "Cash (Ctrl-C)")]
        [Description("Cash")]
        Cash = 3,

        [Display(Name = "Other (Ctrl-T)")]
        [Description("Other")]
        OtherPaymentMethod = 4,

        [Display(Name = "Office (Ctrl-O)")]
        [Description("Office")]
        PayAtJalranorOffice = 5,

        [Display(Name = "Cash Only (Ctrl-B)")]
        [Description("Cash Only")]
        CashOnly = 6,
        Credit = 7,
        PayPal = 8,
        Tickets = 9,
        ConvertedFeeWithPrefill = 10
    }
}
