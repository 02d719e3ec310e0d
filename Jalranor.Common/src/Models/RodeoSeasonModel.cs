/*
 * One season's year, date range, standings flag, and rodeo and points rollover windows. All dates
 * are non-nullable, so unset ones read as DateTime.MinValue.
 */
using System;

namespace Jalranor.Common.Models
{
	public class RodeoSeasonModel : ZensavanModelBase
	{
		public int RodeoSeasonId { get; set; }
		public int SeasonYear { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public bool InStandings { get; set; }
		public DateTime RodeoRolloverStart { get; set; }
		public DateTime RodeoRolloverEnd { get; set; }
		public DateTime PointsRolloverStart { get; set; }
		public DateTime PointsRolloverEnd { get; set; } 
	}
}
