namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a CompetitionFlow data object.
    /// </summary>
    public class CompetitionFlow : ZensavanEntityBase
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CompetitionFlowId { get; set; }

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
        /// Gets or sets the FlowNumber.
        /// </summary>
        public int FlowNumber { get; set; }

        /// <summary>
        /// Gets or sets the AdvancementType.
        /// </summary>
        public BracketAdvanceType AdvancementType { get; set; }

        /// <summary>
        /// Gets or sets the FillOrder.
        /// </summary>
        public OrderOfFillType FillOrder { get; set; }

        /// <summary>
        /// Gets or sets the PlacementType.
        /// </summary>
        public PlacementType PlacementType { get; set; }

        /// <summary>
        /// Gets or sets a bool indicating if there is back to back.
        /// </summary>
        public bool BackToBack { get; set; }

        /// <summary>
        /// Gets or sets the AdvanceTopN.
        /// </summary>
        public int AdvanceTopN { get; set; }

        /// <summary>
        /// Gets or sets the AdvanceValue.
        /// </summary>
        public decimal AdvanceValue { get; set; }

        /// <summary>
        /// Gets or sets the CompetitionEventFlows.
        /// </summary>
        public virtual ICollection<CompetitionEventFlow> CompetitionEventFlows { get; set; }
    }
}
