namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Link between an event and an event selection.
    /// </summary>
    public class EventSelectionLink
    {
        /// <summary>
        /// Gets or Sets EventSelectionLinkID.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EventSelectionLinkID { get; set; }

        /// <summary>
        /// Gets or sets EventID.
        /// </summary>
        public EventIds EventID { get; set; }
        
        /// <summary>
        /// Gets or sets Event.
        /// </summary>
        [ForeignKey("EventID")]
        public Event Event { get; set; }

        /// <summary>
        /// Gets or sets EventSelectionID.
        /// </summary>
        public EventSelectionIds EventSelectionID { get; set; }

        /// <summary>
        /// Gets or sets EventSelection.
        /// </summary>
        [ForeignKey("EventSelectionID")]
        public EventSelection EventSelection { get; set; }
    }
}
