/*
 * Holds counts of new, updated, deleted, conflicted and unchanged records plus a preview-only
 * flag.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
	public class RecordChangesModel
	{
		public int New { get; set; }
		public int Updated { get; set; }
		public int Deleted { get; set; }
		public int Conflicted { get; set; }
		public int Unchanged { get; set; }
		public bool PreviewOnly { get; set; }

		/// <summary>
		/// Any non-zero count, negative included, makes this true; all five at zero gives false.
		/// </summary>
		public bool HasRecords => New != 0 || Updated != 0 || Deleted != 0 || Conflicted != 0 || Unchanged != 0;
	}
}
