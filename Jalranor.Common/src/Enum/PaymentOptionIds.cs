#region

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Used on the fee payment screen. Determines what is allowed when paying a fee.
    /// </summary>
    public enum PaymentOptionIds
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Ok
        /// </summary>
        OK = 1,

        /// <summary>
        /// No checks can be accepted for this fee
        /// </summary>
        NoChecks = 2,

        /// <summary>
        /// No credit cards can be accepted for this fee
        /// </summary>
        NoCreditCards = 3,

        /// <summary>
        /// Cash only is accepted for this fee
        /// </summary>
        CashOnly = 4,
        FfaCombo = 5
    }
}
