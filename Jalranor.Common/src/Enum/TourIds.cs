using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// These are the Tour Ids when a Rodeo has been selected to be a Tour Event
    /// </summary>
    public enum TourIds
    {
        /// <summary>
        /// Numbering starts at 2 and no member is zero, so a default value is not a valid tour.
        /// </summary>
        [Description("Heartland")] Heartland = 2,
        /// <summary>
        /// Xtreme Bulls has a combined tour and three divisions under separate ids.
        /// </summary>
        [Description("Tour")] Tour = 3,
        [Description("Xtreme Bulls")] XtremeBulls = 4,
        [Description("All American")] AllAmerican = 5,
        [Description("Gold")] Gold = 6,
        [Description("Silver")] Silver = 7,
        [Description("Champions Challenge")] ChampionsChallenge = 8,
        [Description("Xtreme Bulls Div 1")] XtremeBullsDiv1 = 9,
        [Description("Xtreme Bulls Div 2")] XtremeBullsDiv2 = 10,
        [Description("Xtreme Bulls Div 3")] XtremeBullsDiv3 = 11
    }
}
