/*
 * Rodeo type row keyed by its RodeoTypeIds value, with a separate RodeoTypeNum, name, description
 * and sort order.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	public class RodeoType
	{
		[Key]
		[Display(Name = "ID")]
		public RodeoTypeIds RodeoTypeId { get; set; }
		/// <summary>
		/// Explicit column names keep each mapping fixed if the property is renamed.
		/// </summary>
		[Column("RodeoTypeNum")]
		public int RodeoTypeNum { get; set; }
		[StringLength(150)]
		[Column("Name")]
		public string Name { get; set; }
		[StringLength(150)]
		[Column("Description")]
		public string Description { get; set; }
		[Column("SortOrder")]
		public int SortOrder { get; set; }
	}
}
