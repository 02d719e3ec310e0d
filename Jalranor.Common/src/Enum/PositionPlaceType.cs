#region

using System.ComponentModel;

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// These are the types of places that are used to create a slot position
    /// </summary>
    public enum PositionPlaceType
    {
        /// <summary>
        /// No type has been assigned
        /// </summary>
        [Description("")] Unassigned = 0,

        /// <summary>
        /// Use the first round position supplied in the data source
        /// </summary>
        [Description("First Round Position")] FirstRoundPosition = 1,

        /// <summary>
        /// Use the world standings place supplied in the data source
        /// </summary>
        [Description("World Standings Place")] WorldStandingsPlace = 2,

        /// <summary>
        /// Use the rodeo standings place supplied in the data source
        /// </summary>
        [Description("Rodeo Standings Place")] RodeoStandingsPlace = 3,

        /// <summary>
        /// Use the total season earnings supplied in the data source
        /// </summary>
        [Description("Total Season Earnings")] TotalSeasonEarnings = 4,

        /// <summary>
        /// Use the rodeo earnings supplied in the data source
        /// </summary>
        [Description("Rodeo Earnings")] RodeoEarnings = 5,

        /// <summary>
        /// Use the season earnings + the rodeo earnings supplied in the data source
        /// </summary>
        [Description("Season Earnings + Rodeo Earnings")] SeasonPlusRodeoEarnings = 6,

        /// <summary>
        /// Use the previous round position supplied in the data source
        /// </summary>
        [Description("Previous Round Position")] PreviousRoundPosition = 7
    }
}
