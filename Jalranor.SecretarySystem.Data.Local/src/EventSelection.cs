namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Event selection.
    /// </summary>
    public class EventSelection
    {
        /// <summary>
        /// Gets or Sets EventSelectionID.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public EventSelectionIds EventSelectionID { get; set; }

        /// <summary>
        /// Gets or Sets DisplayValue.
        /// </summary>
        [StringLength(50)]
        public string DisplayValue { get; set; }

        /// <summary>
        /// Gets or Sets DisplayOrder.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or Sets IsRoughStockEvent.
        /// </summary>
        public bool IsRoughStockEvent { get; set; }
  }
}
