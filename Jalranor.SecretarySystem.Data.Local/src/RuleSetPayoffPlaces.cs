/*
 * Holds NumberPlaces for a rodeo type, event and payoff type, together with lower and upper Go and
 * Money bounds and a HasFinals flag.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	public class RuleSetPayoffPlaces : ZensavanEntityBase
	{
		[Key]
		[Display(Name = "ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int RuleSetPayoffPlacesId { get; set; }
		/// <summary>
		/// ForeignKey on each id names the navigation declared above it; the declaration order does
		/// not affect the mapping.
		/// </summary>
		public RodeoType RodeoType { get; set; }
		[ForeignKey("RodeoType")]
		public RodeoTypeIds RodeoTypeId { get; set; }
		public Event Event { get; set; }
		[ForeignKey("Event")]
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public int LowerGo { get; set; }
		public int UpperGo { get; set; }
		public decimal LowerMoney { get; set; }
		public decimal UpperMoney { get; set; }
		public bool HasFinals { get; set; }
		public int NumberPlaces { get; set; }
	}
}
