namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Rodeo Type Id's
    /// </summary>
    public enum RodeoTypeIds
    {
        /// <summary>
        /// Rodeo type numbers match RuleSetType member for member, from Standard at 1 to NFSR at
        /// 23. Keep the two lists aligned when adding.
        /// </summary>
        Unknown = 0,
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
