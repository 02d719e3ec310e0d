namespace Jalranor.SecretarySystem.Services.Models
{
    /// <summary>
    /// Types of Financial items that the Financial query can return
    /// </summary>
    public enum FinancialItemType
    {
        /// <summary>
        /// Fee
        /// </summary>
        Fee,

        /// <summary>
        /// Payment
        /// </summary>
        Payment,

        /// <summary>
        /// Adjustment
        /// </summary>
        Adjustment,

        /// <summary>
        /// Refund
        /// </summary>
        Refund,

        /// <summary>
        /// Voided Payment
        /// </summary>
        Voided,

        /// <summary>
        /// PayPal
        /// </summary>
        PayPal,

        /// <summary>
        /// Ticket
        /// </summary>
        Ticket,

        /// <summary>
        /// Sale of goods
        /// </summary>
        SaleOfGoods,

        /// <summary>
        /// Converted fee
        /// </summary>
        ConvertedFee
    }

    /// <summary>
    /// Possible values for Payment National Member. ZENSAVAN returns a string, so we can't rely on the underlying type
    /// to handle our mapping. Maps onto the FinancialPaymentMethod lookup table
    /// </summary>
    public enum PaymentMethod
    {
        /// <summary>
        /// Check
        /// </summary>
        Check,

        /// <summary>
        /// Cash
        /// </summary>
        Cash,

        /// <summary>
        /// Prize
        /// </summary>
        Prize,

        /// <summary>
        /// Other
        /// </summary>
        Other,

        /// <summary>
        /// Office
        /// </summary>
        Office,

        /// <summary>
        /// None
        /// </summary>
        None
    }

    /// <summary>
    /// Exit codes returned from the EventService's AddDrawItem method
    /// </summary>
    public enum StockEventResultType
    {
        /// <summary>
        /// Successfully added the item to the Rodeo and Event
        /// </summary>
        Success,

        /// <summary>
        /// Stock is already in the given event, not added or modified
        /// </summary>
        ExistingRide,

        /// <summary>
        /// The StockId was not zero, so we are displaying information about using the old StockId vs. the ride location info
        /// </summary>
        StockUsed
    }
}
