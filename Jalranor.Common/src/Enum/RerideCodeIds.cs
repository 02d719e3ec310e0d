/*
 * Reasons recorded for a reride decision, numbered from zero to fifteen. Most carry a Description
 * with readable text, and Unknown at zero is the default value.
 */
using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    public enum RerideCodeIds
    {
        Unknown = 0,
        [Description("Reride option given")] RerideOptionGiven = 1,
        [Description("No reride option given")] NoRerideOptionGiven = 2,
        [Description("Stock injured prior")] StockInjuredPrior = 3,
        [Description("Inferior performance")] InferiorPerformance = 4,
        [Description("Stock fell")] StockFell = 5,
        [Description("Stock unavailable")] StockUnavailable = 6,
        [Description("Flank")] Flank = 7,
        [Description("Outside assistance")] OutsideAssistance = 8,
        [Description("Fouled")] Fouled = 9,
        [Description("Improperly tipped")] ImproperlyTipped = 10,
        [Description("Judge awarded")] JudgeAwarded = 11,
        [Description("Backed Out")] BackedOut = 12,
        [Description("Not Applicable")] NotApplicable = 13,
        /// <summary>
        /// OfficialRecorderError and RerideNotTaken, like Unknown, have no Description attribute,
        /// so a lookup by that attribute finds none for them.
        /// </summary>
        OfficialRecorderError = 14,
        RerideNotTaken = 15
    }
}
