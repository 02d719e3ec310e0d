namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a EventConfiguration data object.
    /// </summary>
    public class EventConfiguration : ZensavanEntityBase
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EventConfigurationId { get; set; }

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
        /// Gets or sets the GoCount.
        /// </summary>
        public int GoCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event uses brackets.
        /// </summary>
        public bool UseBrackets { get; set; }

        /// <summary>
        /// Gets or sets the LongGoBrackets.
        /// </summary>
        public int LongGoBrackets { get; set; }

        /// <summary>
        /// Gets or sets the SemiBrackets.
        /// </summary>
        public int SemiBrackets { get; set; }

        /// <summary>
        /// Gets or sets the FinalsBrackets.
        /// </summary>
        public int FinalsBrackets { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event has a semi finals.
        /// </summary>
        public bool HasSemiFinal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event has a finals.
        /// </summary>
        public bool HasFinal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event has a wild card.
        /// </summary>
        public bool HasWildCard { get; set; }

        /// <summary>
        /// Gets or sets the ShootOutRound size.
        /// </summary>
        public int? ShootOutRound { get; set; }

        /// <summary>
        /// Gets or sets the shoot out amount.
        /// </summary>
        public decimal ShootOutAmount { get; set; }

        /// <summary>
        /// Gets or sets the PayoffAction.
        /// </summary>
        public PayoffAction PayoffActionEnum { get; set; }

        /// <summary>
        /// Gets or sets the FinalsFalg.
        /// </summary>
        public FinalType FinalsFlag { get; set; }

        /// <summary>
        /// Gets or sets the DeductionPercent.
        /// </summary>
        public decimal DeductionPercent { get; set; }

        /// <summary>
        /// Gets or sets the DayMoneyDeduction.
        /// </summary>
        public decimal DayMoneyDeduction { get; set; }

        /// <summary>
        /// Gets or sets the DayMoneyPayoutPositions.
        /// </summary>
        public int DayMoneyPayoutPositions { get; set; }

        /// <summary>
        /// Gets or sets a bool value indicating if the event is back to back.
        /// </summary>
        public bool BackToBack { get; set; }

        /// <summary>
        /// Gets or sets the DecimalPrecision.
        /// </summary>
        public int DecimalPrecision { get; set; }

        /// <summary>
        /// Gets or sets the initial entries for the event.
        /// </summary>
        public int InitialEntries { get; set; }

        /// <summary>
        /// Gets or sets the OrderOfFillType.
        /// </summary>
        public OrderOfFillType OrderOfFill { get; set; }

        /// <summary>
        /// Gets or sets the Status of the Event.
        /// </summary>
        public EventStatus EventStatus { get; set; }

        /// <summary>
        /// Gets or sets the number of left/right judges sets.
        /// </summary>
        public int LeftRightJudgesSets { get; set; }

        /// <summary>
        /// Gets or sets the finals payout factor.
        /// </summary>
        public decimal FinalsPayoutFactor { get; set; }

        /// <summary>
        /// Gets or sets the finals amount.
        /// </summary>
        public decimal FinalsAmount { get; set; }

        /// <summary>
        /// Gets or sets the Committee Purse.
        /// </summary>
        public decimal CommitteePurse { get; set; }

        /// <summary>
        /// Gets or sets the Sponsor Purse.
        /// </summary>
        public decimal SponsorPurse { get; set; }

        /// <summary>
        /// Gets or sets additional Compensation.
        /// </summary>
        public decimal AdditionalCompensation { get; set; }

        /// <summary>
        /// Gets or sets the CommitteeDayMoneyPurse.
        /// </summary>
        public decimal CommitteeDayMoneyPurse { get; set; }

        /// <summary>
        /// Gets or sets the default appearance fee.
        /// </summary>
        [DefaultValue(typeof(decimal), "0")]
        public decimal DefaultAppearanceFee { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event has Average.
        /// </summary>
        public bool HasAverage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event has Short Go's included in the average.
        /// </summary>
        public bool AverageIncludesShortGos { get; set; }

        /// <summary>
        /// Gets or sets the overridden default number of performances to count towards the average.
        /// </summary>
        public int? AveragePlacesOverride { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Ground money contributes to championship points.
        /// </summary>
        public bool GroundMoneyIncludedInChampionshipPoints { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the event is a  championship.
        /// </summary>
        public bool IsChampionship { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event has to be included in winnings.
        /// </summary>
        [DefaultValue("True")]
        public bool IncludeInWinnings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this competition defers payout until after a no ride.
        /// </summary>
        /// <returns>True meaning the competition defers payout until after a no ride.</returns>
        public bool NoRideDeferredPayout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user overwrote the average payout.
        /// </summary>
        public bool IsAveragePayoutOverwritten { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event is in process.
        /// </summary>
        public bool InProgress { get; set; }

        /// <summary>
        /// Overrides the Equals method of the EventConfiguration object.
        /// </summary>
        /// <param name="obj">The event configuration object.</param>
        /// <returns>Whether the two objects are equal.</returns>
        public override bool Equals(object obj)
        {
            // Equality rests only on the database key, so two unsaved instances, both with id 0,
            // compare equal; keep this in mind before putting new rows in sets or dictionaries.
            if (obj == null || !(obj is EventConfiguration))
            {
                return false;
            }

            // Any subclass instance with the same id also compares equal, since the check uses
            // "is" rather than an exact type match.
            return ((EventConfiguration)obj).EventConfigurationId == this.EventConfigurationId;
        }

        /// <summary>
        /// Overrides the GetHashCode method of the EventConfiguration object.
        /// </summary>
        /// <returns>The hash code for the event configuration object.</returns>
        public override int GetHashCode()
        {
            // The hash depends only on EventConfigurationId, as Equals does. When the key is
            // assigned on save the hash changes, so an instance placed in a hashed collection
            // before saving can no longer be found in it.
            return -788045790 + this.EventConfigurationId.GetHashCode();
        }
    }
}
