namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a configuration of a Share fee that is adjusted for when a performer turns out.
    /// </summary>
    public class FeeAdjustmentConfiguration
    {
        /// <summary>
        /// Gets or sets the primary key.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int FeeAdjustmentConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the FeeCodeId.
        /// </summary>
        public FeeCodeIds FeeCodeId { get; set; }

        /// <summary>
        /// Gets or sets the FeeCode that is to be adjusted.
        /// </summary>
        [ForeignKey("FeeCodeId")]
        public FeeCode FeeCode { get; set; }

        /// <summary>
        /// Gets or sets the Turnout code on which to adjust the Fee.
        /// </summary>
        public TurnoutCodeIds TurnoutCodeId { get; set; }

        /// <summary>
        /// Gets or sets the TurnoutCode on which to adjust the Fee.
        /// </summary>
        [ForeignKey("TurnoutCodeId")]
        public TurnoutCode TurnoutCode { get; set; }

        /// <summary>
        /// Gets or sets the EventId, which is nullable; if its not null, than this is the Event the configuration applies to.
        /// </summary>
        public EventIds? EventId { get; set; }

        /// <summary>
        /// Gets or sets the Event that the configuration applies to.
        /// </summary>
        [ForeignKey("EventId")]
        public Event Event { get; set; }

        /// <summary>
        /// Gets or sets the CardTypeId, which is nullable; if its not null, meaning the configuration applies only to a
        /// particular card type.
        /// </summary>
        public CardTypeIds? CardTypeId { get; set; }

        /// <summary>
        /// Gets or sets the CardType, which is nullable.
        /// </summary>
        [ForeignKey("CardTypeId")]
        public CardType CardType { get; set; }

        /// <summary>
        /// Gets or sets the CardLevelId, which is nullable; if its not null, meaning the configuration applies only to
        /// a particular level card type.
        /// </summary>
        public CardLevelIds? CardLevelId { get; set; }

        /// <summary>
        /// Gets or sets the CardLevel, which is nullable.
        /// </summary>
        [ForeignKey("CardLevelId")]
        public CardLevel CardLevel { get; set; }

        /// <summary>
        /// Gets or sets the PaymentOptionId, which is nullable; if its not null, meaning the configuration applies only
        /// to a PaymentOption.
        /// </summary>
        public PaymentOptionIds? PaymentOptionId { get; set; }

        /// <summary>
        /// Gets or sets the PaymentOption, which is nullable.
        /// </summary>
        [ForeignKey("PaymentOptionId")]
        public PaymentOption PaymentOption { get; set; }

        /// <summary>
        /// Gets or sets if the adjustment is a credit or not.
        /// </summary>
        public bool Refundable { get; set; }
    }
}
