using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Ruleset Payoff Type
    /// </summary>
    public enum RulesetPayoffType
    {
        /// <summary>
        /// Unkown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Long Go
        /// </summary>
        [Display(Name = "Long Go")]
        [Description("Long Go")]
        LongGo = 1,

        /// <summary>
        /// Progressive
        /// </summary>
        [Display(Name = "Progressive")]
        [Description("Progressive")]
        Progressive = 2,

        /// <summary>
        /// Finals
        /// </summary>
        [Display(Name = "Finals")]
        [Description("Finals")]
        Finals = 3,

        /// <summary>
        /// Aggregate
        /// </summary>
        [Display(Name = "Aggregate")]
        [Description("Aggregate")]
        Aggregate = 4,

        /// <summary>
        /// WildCard
        /// </summary>
        [Display(Name = "WildCard")]
        [Description("WildCard")]
        WildCard = 5,

        /// <summary>
        /// ShootOut
        /// </summary>
        [Display(Name = "ShootOut")]
        [Description("ShootOut")]
        ShootOut = 6
    }
}
