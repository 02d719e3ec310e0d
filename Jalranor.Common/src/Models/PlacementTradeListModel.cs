/*
 * Groups placement trade rows for one rodeo. The list model carries the rodeo's id and number plus
 * ZensavanId from ZensavanModelBase, and each item is a flat row of event, go, position, person
 * and stock text.
 */
using System;
using System.Collections.Generic;

namespace Jalranor.Common.Models
{
	public class PlacementTradeListModel : ZensavanModelBase
	{
		public int RodeoId { get; set; }
		public int RodeoNumber { get; set; }
		/// <summary>
		/// Null until assigned, since no constructor creates it.
		/// </summary>
		public List<PlacementTradeItemModel> Trades { get; set; }
	}

	/// <summary>
	/// Does not derive from ZensavanModelBase, so items have no ZensavanId of their own.
	/// </summary>
	public class PlacementTradeItemModel
	{
		public int RodeoId { get; set; }
		public int EventTypeId { get; set; }
		public int EventTypeIdOverride { get; set; }
		public string EventName { get; set; }
		public string BuddyGroupNumber { get; set; }
		public DateTime? PerformanceStartDate { get; set; }
		public string PerformanceDescription { get; set; }
		public int? GoNumber { get; set; }
		public string GoRound { get; set; }
		public int Position { get; set; }
		public int? PersonId { get; set; }
		public string PersonName { get; set; }
		public string PhoneNumber { get; set; }
		public string City { get; set; }
		public string StateCode { get; set; }
		public string StockName { get; set; }
		public string TurnoutDescription { get; set; }
	}
}
