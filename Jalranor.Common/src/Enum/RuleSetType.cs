#region

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// This is the Rule Set type Enum. It always makes me a little nervous to have values that define what the order is supposed to be.
    /// I don't know of a better way, at the moment though. It is a prescription for disaster to change this order in the database
    /// </summary>
    public enum RuleSetType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Per the note above, the numbers define order and are stored, so never renumber; add new
        /// types at the end. RodeoTypeIds uses the same numbering and must change with it.
        /// </summary>
        Standard = 1,
        PermitSection = 2,
        PermitSession = 3,
        BarebackHorizon = 4,
        XBulls = 5,
        SteerRoping = 6,
        XBroncs = 7,
        WorldsToughest = 8,
        TimedEvent = 9,
        LegacySR = 10,
        CircuitFinals = 11,
        Finale = 12,
        Breakaway = 13,
        CanadaCoSanction = 14,
        GBRodeo = 15,
        TeamRoping = 16,
        TDRoping = 17,
        Rollover = 18,
        ChampionsChallenge = 19,
        SteerWrestling = 20,
        XBareback = 21,
        NFR = 22,
        NFSR = 23
    }
}
