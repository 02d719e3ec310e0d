/*
 * Same columns as RuleSetPayoffPlaces plus RodeoId, so one rodeo can hold its own places settings
 * for a rodeo type, event and payoff type.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	public class RuleSetPayoffPlacesOverride : ZensavanEntityBase
	{
		/// <summary>
		/// Shares its key name with RuleSetPayoffPlaces, but it is a separate identity column
		/// numbered by the store for this table alone.
		/// </summary>
		[Key]
		[Display(Name = "ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int RuleSetPayoffPlacesId { get; set; }
		public RodeoType RodeoType { get; set; }
		[ForeignKey("RodeoType")]
		public RodeoTypeIds RodeoTypeId { get; set; }

		[ForeignKey("Rodeo")]
		public int RodeoId { get; set; }
		public Rodeo Rodeo { get; set; }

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
