namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// TurnoutCode.
    /// </summary>
    public class TurnoutCode
    {
        /// <summary>
        /// Gets or Sets TurnoutCodeId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public TurnoutCodeIds TurnoutCodeId { get; set; }

        /// <summary>
        /// Gets or Sets Code.
        /// </summary>
        [StringLength(10)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the boolean indicating if this codes adjust the payoffs.
        /// </summary>
        public bool AdjustsPayoff { get; set; }

  		/// <summary>
        /// Gets or sets EventId.
        /// </summary>
        public EventIds? EventId { get; set; }

		/// <summary>
        /// Gets or sets Event.
        /// </summary>
        [ForeignKey("EventId")]
        public Event Event { get; set; }

		/// <summary>
        /// Gets or sets the code from CD.
        /// </summary>
    	[StringLength(1)]
        public string CodeUsedAtCD { get; set; }
    }
}
