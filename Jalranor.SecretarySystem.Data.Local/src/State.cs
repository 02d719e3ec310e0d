/*
 * State row keyed by its StateIds value, belonging to one Country through CountryId, with a code
 * of up to three characters.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	public class State
	{
		[Key]
		[Display(Name = "ID")]
		public StateIds StateId { get; set; }
		public CountryIds CountryId { get; set; }
		[ForeignKey("CountryId")]
		public Country Country { get; set; }
		[StringLength(3)]
		public string Code { get; set; }
		[StringLength(100)]
		public string Description { get; set; }
	}
}
