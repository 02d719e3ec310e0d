/*
 * The kind of payoff a rodeo's stats come from. Each named kind carries the same text in Display
 * and Description, so either attribute gives "Long Go" for LongGo.
 */
#region

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Rodeo Payoff type is what kind of payoff this data comes from for it's stats
    /// </summary>
    public enum RodeoPayoffType
    {
        /// <summary>
        /// Unknown is zero and the default, and it alone has no Display or Description text.
        /// </summary>
        Unknown = 0,

        [Display(Name = "Long Go")]
        [Description("Long Go")]
        LongGo = 1,

        [Display(Name = "Progressive")]
        [Description("Progressive")]
        Progressive = 2,

        [Display(Name = "Finals")]
        [Description("Finals")]
        Finals = 3,

        [Display(Name = "Aggregate")]
        [Description("Aggregate")]
        Aggregate = 4,

        /// <summary>
        /// WildCard and ShootOut display without a space, unlike "Long Go" and "Short Round".
        /// </summary>
        [Display(Name = "WildCard")]
        [Description("WildCard")]
        WildCard = 5,

        [Display(Name = "ShootOut")]
        [Description("ShootOut")]
        ShootOut = 6,

        [Display(Name = "Short Round")]
        [Description("Short Round")]
        ShortRound = 7,

        [Display(Name = "Flat")]
        [Description("Flat")]
        Flat = 8
    }
}
