namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using Jalranor.Common.Util;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a EventFeeConfiguration data object.
    /// </summary>
    public class EventFeeConfiguration : ZensavanEntityBase
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EventFeeConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the RodeoId.
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Gets or sets the Rodeo.
        /// </summary>
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets or sets the EventId.
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Gets or sets the Event.
        /// </summary>
        [ForeignKey("EventId")]
        public Event Event { get; set; }

        /// <summary>
        /// Gets or sets the FeeCodeId.
        /// </summary>
        public FeeCodeIds FeeCodeId { get; set; }

        /// <summary>
        /// Gets or sets the FeeCode.
        /// </summary>
        [ForeignKey("FeeCodeId")]
        public FeeCode FeeCode { get; set; }

        /// <summary>
        /// Gets or sets the CardTypeId.
        /// </summary>
        public CardTypeIds? CardTypeId { get; set; }

        /// <summary>
        /// Gets or sets the CardType.
        /// </summary>
        [ForeignKey("CardTypeId")]
        public CardType CardType { get; set; }

        /// <summary>
        /// Gets or sets the CardLevelId.
        /// </summary>
        public CardLevelIds? CardLevelId { get; set; }

        /// <summary>
        /// Gets or sets the CardLevel.
        /// </summary>
        [ForeignKey("CardLevelId")]
        public CardLevel CardLevel { get; set; }

        /// <summary>
        /// Gets or sets the PaymentOptionId.
        /// </summary>
        public PaymentOptionIds? PaymentOptionId { get; set; }

        /// <summary>
        /// Gets or sets the PaymentOption.
        /// </summary>
        [ForeignKey("PaymentOptionId")]
        public PaymentOption PaymentOption { get; set; }

        /// <summary>
        /// Gets or sets the GoNumber.
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// Gets or sets the Amount.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the fee is refundable.
        /// </summary>
        public bool Refundable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the competitor gives a stock fee for running a short go.
        /// </summary>
        public bool StockFeeForShortGo { get; set; }

        /// <summary>
        /// Gets or sets the Amount paid for running a short go if Stock Fee flag is on.
        /// </summary>
        public decimal? StockFeeForShortGoAmount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the stock fee is applicable.
        /// </summary>
        public bool StockFeeAppToggle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Go unclaimed in bracket events (event 23 and similar) should be added to Average.
        /// </summary>
        public bool UnclaimedGoesInAverage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the competitor gets a championship point.
        /// </summary>
        public bool IsChampionship { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the competitor gets winnings.
        /// </summary>
        public bool IncludeInWinnings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the configuration has changed.
        /// </summary>
        [NotMapped]
        public bool ConfigurationChanged { get; set; }

        /// <summary>
        /// Gets the display name for this configuration object.
        /// </summary>
        [NotMapped]
        public string DisplayName
        {
            get
            {
                // Both parts come from the enum descriptions, not from the loaded Event or
                // FeeCode, so this works even when the navigation properties are null.
                return string.Format("{0} {1}", EnumerateUtil.GetDescription(this.EventId), EnumerateUtil.GetDescription(this.FeeCodeId));
            }
        }

        /// <summary>
        /// Gets the display name with the amount for this configuration object.
        /// </summary>
        [NotMapped]
        public string DisplayNameWithValue
        {
            get
            {
                // The amount is formatted with the default decimal format of the current culture
                // and keeps all stored decimals, for example "$25.00" or "$25.5"; it is not
                // currency formatting.
                return string.Format("{0} - ${1}", this.DisplayName, this.Amount);
            }
        }
    }
}
