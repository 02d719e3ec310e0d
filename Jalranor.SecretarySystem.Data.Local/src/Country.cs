/*
 * Country row keyed by its CountryIds enum value, with a code of up to three characters.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using Jalranor.Common.Enum;

	public class Country
	{
		[Key]
		[Display(Name = "ID")]
		public CountryIds CountryId { get; set; }
		[StringLength(3)]
		public string Code { get; set; }
		[StringLength(100)]
		public string Description { get; set; }
	}
}
