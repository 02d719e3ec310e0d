/*
 * Carries the inputs for refunding event fees: member, event, rodeo, a main turnout code with
 * further turnout codes, a go number, and a refund flag.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
	public class RefundEventFeesModel
	{
		public int MemberId { get; set; }
		public EventIds EventId { get; set; }
		public int RodeoId { get; set; }
		public TurnoutCodeIds TurnoutCodeId { get; set; }
		public List<TurnoutCodeIds> OtherTurnoutCodeIds { get; set; }
		public bool RefundFee { get; set; }
		public string GoNumber { get; set; }
	}
}
