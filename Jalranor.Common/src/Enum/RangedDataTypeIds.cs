/*
 * Kinds of ranged data, each tagged with a two-letter Description code; numbering starts at one,
 * so zero names no member.
 */
using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    public enum RangedDataTypeIds
    {
        [Description("CD")] CommitteeDues = 1,
        [Description("AF")] ApprovalFee = 2,
        [Description("AI")] ApprovalInterval = 3,
        [Description("XB")] XTremeBulls = 4,
        [Description("HT")] HeartlandTour = 5,
        [Description("AM")] AllAmericanTour = 6
    }
}
