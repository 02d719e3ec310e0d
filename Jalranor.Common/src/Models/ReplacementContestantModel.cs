/*
 * Links a member id to a rodeo, plus ZensavanId from ZensavanModelBase.
 */
namespace Jalranor.Common.Models
{
	public class ReplacementContestantModel : ZensavanModelBase
	{
		public int ReplacementContestantId { get; set; }
		public int RodeoId { get; set; }
		public int MemberId { get; set; }
	}
}
