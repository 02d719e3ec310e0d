using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	/// <summary>
	/// Defines the sections to be displayed in the arena for a particular event.
	/// </summary>
	public class SectionListModel
	{
		/// <summary>
		/// Arena display sections for one competition, with the events and competition events they
		/// cover.
		/// </summary>
		public int RodeoId { get; set; }
		public List<SectionModel> Sections { get; set; }
		public List<CompetitionEventModel> CompetitionEvents { get; set; }
		public int CompetitionId { get; set; }
		public List<EventIds> EventIds { get; set; }
	}
}
