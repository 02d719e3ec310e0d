/*
 * Links one report to one email report group, each row pairing an EmailReportSettingId with a
 * ReportId.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	public class EmailReportCollectionSetting
	{
		/// <summary>
		/// Identity column, so the store assigns it when the row is inserted.
		/// </summary>
		[Key]
		[Display(Name = "ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int EmailReportCollectionSettingId { get; set; }
		public int EmailReportSettingId { get; set; }
		[ForeignKey("EmailReportSettingId")]
		public EmailReportSetting EmailReportSetting { get; set; }
		public int ReportId { get; set; }
		[ForeignKey("ReportId")]
		public Report Report { get; set; }
	}
}
