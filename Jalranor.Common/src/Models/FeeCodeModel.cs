/*
 * One fee code: its code text, description, and flags for rodeo level and for inclusion in payoff.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class FeeCodeModel : ZensavanModelBase
    {
        public FeeCodeIds FeeCodeId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public bool RodeoLevel { get; set; }
        public bool IncludeInPayoff { get; set; }
    }
}
