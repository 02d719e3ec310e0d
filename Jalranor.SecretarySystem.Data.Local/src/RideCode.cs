/*
 * Ride code row keyed by its RideCodeIds value, belonging to an event type and, when EventId is
 * set, to one event.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using Jalranor.Common.Enum;

	public class RideCode
	{
		[Key]
		[Display(Name = "ID")]
		public RideCodeIds RideCodeId { get; set; }
		public EventType EventType { get; set; }
		[StringLength(50)]
		public string Description { get; set; }
		[StringLength(20)]
		public string Code { get; set; }
		[StringLength(1)]
		public string Shortcut { get; set; }
		public EventIds? EventId { get; set; }
		[ForeignKey("EventId")]
		public Event Event { get; set; }
		public bool StockCanGetScore { get; set; }

		/// <summary>
		/// Not stored; Shortcut "X" and Description "Sample" give "(X) Sample", and a null Shortcut
		/// gives "() Sample".
		/// </summary>
		[NotMapped]
		public string CodeAndDescription
		{ get { return "(" + Shortcut + ") " + Description; } }
	}
}
