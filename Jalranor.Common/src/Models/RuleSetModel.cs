/*
 * Holds a rule set's id, type, description and version number.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class RuleSetModel : ZensavanModelBase
    {
        public int RuleSetId { get; set; }
        public RuleSetType RuleSetType { get; set; }
        public string Description { get; set; }
        public int Version { get; set; }
    }
}
