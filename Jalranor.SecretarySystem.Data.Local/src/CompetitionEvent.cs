namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using Jalranor.Common.Util;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a CompetitionEvent data object.
    /// </summary>
    public class CompetitionEvent : ZensavanEntityBase
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CompetitionEventId { get; set; }

        /// <summary>
        /// Gets or sets the Competition.
        /// </summary>
        public virtual Competition Competition { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionId.
        /// </summary>
        [ForeignKey("Competition")]
        public int CompetitionId { get; set; }

        /// <summary>
        /// Gets or sets the GoNumber.
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// Gets or sets the GoType.
        /// </summary>
        public GoType GoType { get; set; }

        /// <summary>
        /// Gets or sets the Event.
        /// </summary>
        public virtual Event Event { get; set; }

        /// <summary>
        /// Gets or sets the EventId.
        /// </summary>
        [ForeignKey("Event")]
        public EventIds EventId { get; set; }

        /// <summary>
        /// Gets or sets the SectionNumber.
        /// </summary>
        public int SectionNumber { get; set; }

        /// <summary>
        /// Gets or sets the BracketId.
        /// </summary>
        public int? BracketId { get; set; }

        /// <summary>
        /// Gets or sets the Rodeo.
        /// </summary>
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets or sets the RodeoId.
        /// </summary>
        [ForeignKey("Rodeo")]
        public int RodeoId { get; set; }

        /// <summary>
        /// Gets or sets the text name of a GoType
        /// </summary>
        [NotMapped]
        public string GoTypeDescription
        {
            get
            {
                // Computed from GoType and GoNumber on every read; the stored columns are the only
                // source.
                return this.GetGoTypeDescription();
            }

            // Empty setter: assignments are discarded, which lets binding or serialization write
            // the property without error while the value stays derived.
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the Abbreviation for the Event.
        /// </summary>
        [NotMapped]
        public string PerfAbbreviation
        {
            get
            {
                // Empty string when Competition is not loaded or its type is none of the three
                // handled below.
                return this.GetPerfAbbreviation();
            }

            // Empty setter for the same reason as GoTypeDescription: writes are ignored.
            set
            {
            }
        }

        /// <summary>
        /// Gets the Section description.
        /// </summary>
        public string SectionDescription
        {
            get
            {
                // Section numbers of zero or less mean "no section" and give an empty string; for
                // example, 2 gives "Section 2".
                if (this.SectionNumber > 0)
                {
                    return "Section " + this.SectionNumber.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all rides are complete.
        /// </summary>
        public bool AllRidesComplete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the payoffs have been overwritten.
        /// </summary>
        public bool IsPayoutOverwritten { get; set; }

        /// <summary>
        /// Gets the text for the GoType
        /// </summary>
        /// <returns>The text value of the GoType</returns>
        private string GetGoTypeDescription()
        {
            string result;
            // Short goes show just the number, for example GoNumber 2 gives "2"; semis wrap it,
            // giving "Semi(2)"; other types show only their enum description and drop the number.
            if (this.GoType == GoType.Short)
            {
                result = this.GoNumber.ToString();
            }
            else if (this.GoType == GoType.Semi)
            {
                result = "Semi(" + this.GoNumber.ToString() + ")";
            }
            else
            {
                result = EnumerateUtil.GetDescription(this.GoType);
            }

            return result;
        }

        /// <summary>
        /// Gets the Performance Abbreviation.
        /// </summary>
        /// <returns>The character abbreviation for the event.</returns>
        private string GetPerfAbbreviation()
        {
            string result = string.Empty;
            if (this.Competition != null)
            {
                // The three checks are independent ifs on one enum value, so at most one matches.
                // Convert.ToInt32 rounds the decimal SequenceNumber to the nearest even integer on
                // a tie, so 2.5 gives "P2 GO1" and 3.5 gives "P4 GO1".
                if (this.Competition.CompetitionType == CompetitionType.Championship)
                {
                    result = "P" + System.Convert.ToInt32(this.Competition.SequenceNumber).ToString() 
                        + " GO" + this.GoNumber.ToString();
                }

                if (this.Competition.CompetitionType == CompetitionType.Finals)
                {
                    result = "S" + System.Convert.ToInt32(this.Competition.SequenceNumber).ToString() 
                        + " GO" + this.GoNumber.ToString();
                }

                if (this.Competition.CompetitionType == CompetitionType.ShootOut)
                {
                    result = "SS" + System.Convert.ToInt32(this.Competition.SequenceNumber).ToString() 
                        + " GO" + this.GoNumber.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the Performance (Competition description plus Go number with value).
        /// </summary>
        [NotMapped]
        public string Performance
        {
            get
            {
                // With Competition null the description part is empty, giving " - Go: 3". Short
                // goes get no suffix; semis show "(Semi)"; others show their description, for
                // example "Finals - Go: 1 (<description>)".
                return this.Competition?.Description + " - Go: " + this.GoNumber.ToString() + (this.GoType != GoType.Short ? " (" + (this.GoType == GoType.Semi ? "Semi" : EnumerateUtil.GetDescription(this.GoType)) + ")" : "");
            }
        }
    }
}
