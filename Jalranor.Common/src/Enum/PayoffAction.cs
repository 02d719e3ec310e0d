using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// The grouping a payoff is calculated for
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PayoffAction
    {
        /// <summary>
        /// Zero is Go, so an unset payoff action reads as Go rather than as unknown.
        /// </summary>
        [Description("Go")] Go = 0,
        [Description("Performance")] Performance = 1,
        [Description("Bracket")] Bracket = 2,
        [Description("Section")] Section = 3,
        [Description("Re-calc")] Re_calc = 4
    }
}
