/*
 * Holds one fee charged to a person at a rodeo, plus ZensavanId from ZensavanModelBase.
 */
using Jalranor.Common.Enum;
using System;

namespace Jalranor.Common.Models
{
	public class FeeModel : ZensavanModelBase
	{
		public int FeeId { get; set; }
		public int RodeoId { get; set; }
		public int PersonId { get; set; }
		public FeeCodeIds FeeCodeId { get; set; }
		public ZensavanEventIds EventId { get; set; }
		public GoType? GoType { get; set; }
		public decimal Amount { get; set; }
		public string Comment { get; set; }
		/// <summary>
		/// Three states: null when no refund value was set, otherwise true or false.
		/// </summary>
		public Boolean? Refunded { get; set; }
		public DateTime CreatedTime { get; set; }
	}
}
