namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using Jalranor.Common.Util;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Represents the reports available in the system.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Gets or sets the ReportId.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public int ReportId { get; set; }

        /// <summary>
        /// Gets or sets the Category.
        /// </summary>
        public ReportCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the name of the report.
        /// </summary>
        [StringLength(256)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the report title.
        /// </summary>
        [StringLength(256)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the file name for the report.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the name of the Category.
        /// </summary>
        public string CategoryName
        {
            get
            {
                // Computed on each read from the enum's description, so renaming the description
                // changes what the UI shows without any data change.
                return EnumerateUtil.GetDescription(this.Category);
            }
        }

        /// <summary>
        /// Gets or sets the report parameters.
        /// </summary>
        public virtual IList<ReportParameter> Parameters { get; set; }
    }
}
