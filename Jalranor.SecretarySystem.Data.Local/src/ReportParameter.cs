namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using System;
    using System.Collections;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents the report parameter model
    /// </summary>
    public class ReportParameter
    {
        /// <summary>
        /// Gets or sets the report parameter primary key.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public int ReportParameterId { get; set; }

        /// <summary>
        /// Gets or sets the Report Id that the Report Parameter belongs to.
        /// </summary>
        public int ReportId { get; set; }

        /// <summary>
        /// Gets or sets the report that the Report Parameter belongs to.
        /// </summary>
        [ForeignKey("ReportId")]
        public Report Report { get; set; }

        /// <summary>
        /// Gets or sets the name of the Report Parameter.
        /// </summary>
        [StringLength(75)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Title of the Report Parameter.
        /// </summary>
        [StringLength(256)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the display order of the report parameter.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the type of report parameter.
        /// </summary>
        public ReportParameterType ParameterType { get; set; }

        /// <summary>
        /// Gets or sets the default report value.
        /// </summary>
        [StringLength(256)]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the report choice values
        /// </summary>
        public string ChoiceValues { get; set; }

        /// <summary>
        /// Gets or sets the report parameter value.
        /// </summary>
        [NotMapped]
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the IEnumerable collection of choices.
        /// </summary>
        [NotMapped]
        public IEnumerable Choices { get; set; }

        /// <summary>
        /// Gets or sets the selected choices.
        /// </summary>
        [NotMapped]
        public string SelectedChoices { get; set; }

        /// <summary>
        /// Gets or sets the Tabe Index for displaying the control.
        /// </summary>
        [NotMapped]
        public int TabIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to set this control as a tab stop.
        /// </summary>
        [NotMapped]
        public bool IsTabStop { get; set; }
    }
}
