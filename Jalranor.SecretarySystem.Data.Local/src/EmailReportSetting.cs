/*
 * A named group of emailed reports for one rodeo, with all recipients held in one string.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	public class EmailReportSetting
	{
		[Key]
		[Display(Name = "ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int EmailReportSettingId { get; set; }
		public int RodeoId { get; set; }
		[ForeignKey("RodeoId")]
		public Rodeo Rodeo { get; set; }
		public string ReportGroupName { get; set; }
		public string RecipientList { get; set; }

		/// <summary>
		/// Returns ReportGroupName as it stands; a null name is not replaced, so the result can be
		/// null.
		/// </summary>
		public override string ToString()
		{
			string ret = string.Empty;
			if ( this.ReportGroupName != string.Empty ) { ret = this.ReportGroupName; }
			return ret;
		}
	}
}
