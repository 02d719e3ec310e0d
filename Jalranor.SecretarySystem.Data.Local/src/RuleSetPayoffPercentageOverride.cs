/*
 * One rodeo's payoff percentage for a placing, scoped by rodeo type, event and payoff type, with
 * its own store-generated key.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	public class RuleSetPayoffPercentageOverride : ZensavanEntityBase
	{
		[Key]
		[Display(Name = "ID")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int RuleSetPayoffPercentageId { get; set; }
		public RodeoTypeIds RodeoTypeId { get; set; }
		[ForeignKey("RodeoTypeId")]
		public RodeoType RodeoType { get; set; }

		/// <summary>
		/// ForeignKey here sits on the id and names the navigation, the reverse of the RodeoTypeId
		/// pairing; both link the same way.
		/// </summary>
		[ForeignKey("Rodeo")]
		public int RodeoId { get; set; }
		public Rodeo Rodeo { get; set; }

		public Event Event { get; set; }
		[ForeignKey("Event")]
		public EventIds EventId { get; set; }
		public RodeoPayoffType RodeoPayoffType { get; set; }
		public int NumberPlaces { get; set; }
		public int ActualPlace { get; set; }
		public decimal Percentage { get; set; }
	}
}
