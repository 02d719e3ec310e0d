/*
 * Bracket settings per rule set, rodeo type and event. It holds bracket counts for long go, semi
 * and finals, but advance rules only for long go and semi.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
	public class RuleSetEventBracketConfigurationModel : ZensavanModelBase
	{
		public int RuleSetEventBracketConfigurationId { get; set; }
		/// <summary>
		/// An int named RodeoTypeid, not the RodeoTypeIds enum.
		/// </summary>
		public int RodeoTypeid { get; set; }
		public int RuleSetId { get; set; }
		public EventIds EventId { get; set; }
		public bool UseBrackets { get; set; }
		public int LongGoBrackets { get; set; }
		public int SemiBrackets { get; set; }
		public int FinalsBrackets { get; set; }
		public BracketAdvanceType LongGoAdvanceType { get; set; }
		public int LongGoAdvanceTopN { get; set; }
		public int LongGoAdvanceValue { get; set; }
		public BracketAdvanceType SemiAdvanceType { get; set; }
		public int SemiAdvanceTopN { get; set; }
		public int SemiAdvanceValue { get; set; }
	}
}
