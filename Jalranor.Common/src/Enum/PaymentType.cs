namespace Jalranor.Common.Enum
{
    /// <summary>
    /// These are typical payment transactions performed
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// The patron has made a payment towards the balance of a fee or membership account.
        /// </summary>
        Payment = 0,

        /// <summary>
        /// The patron has been immediately given a fee or membership adjustment
        /// </summary>
        Adjustment = 1,

        /// <summary>
        /// The patron has had an adjustment placed on their account which has now been voided.
        /// </summary>
        Voided = 2,

        /// <summary>
        /// Reverse Refund.
        /// </summary>
        ReverseRefund = 3,

        /// <summary>
        /// PayPal.
        /// </summary>
        PayPal = 4,

        /// <summary>
        /// Associated With.
        /// </summary>
        AssociatedWith = 5
    }
}
