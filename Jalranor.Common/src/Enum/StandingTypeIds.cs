/*
 * Kinds of standings, each with a Description that holds its display name, such as "Circuit" for
 * CircuitStandings.
 */
using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Numbering starts at one with no zero member, so default(StandingTypeIds) is 0, which
    /// Enum.IsDefined reports as not a named value.
    /// </summary>
    public enum StandingTypeIds
    {
        [Description("JALRANOR World Standings")] WorldStandings = 1,
        [Description("Wrangler Million Dollar Tour")] WranglerMillionDollarTour = 2,
        [Description("All American ProRodeo Series")] AllAmerican = 3,
        [Description("Xtreme Bulls")] XtremeBulls = 4,
        [Description("Champions Challenge Individual")] ChampionsChallengeIndividual = 5,
        [Description("Rookie")] Rookie = 6,
        [Description("Permit")] Permit = 7,
        [Description("Champions Challenge Team")] ChampionsChallengeTeam = 8,
        [Description("Circuit")] CircuitStandings = 9,
        [Description("Tour")] TourStandings = 10,
        [Description("Qualification")] Qualification = 11,
        [Description("All-Around")] AllAround = 12
    }
}
