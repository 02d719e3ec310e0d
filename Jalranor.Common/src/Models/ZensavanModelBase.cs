namespace Jalranor.Common.Models
{
	/// <summary>
	/// Provides the minimum fields to perform versioning of an zensavan entity
	/// </summary>
	public class ZensavanModelBase
	{
		/// <summary>
		/// Used to link the local database zensavan_id to its respective representation on the server
		/// </summary>
		public int ZensavanId { get; set; }
	}
}
