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
        NFSR = 23,
        /// <summary>
        /// The rodeo type the default payoff rules are seeded for; no rodeo type row is seeded for it.
        /// </summary>
        Pca = 24,

        /// <summary>
        /// The rope against time (single) rule set's type; no rodeo type row is seeded for it.
        /// </summary>
        RopeagainstTimeSingle = 25,

        /// <summary>
        /// A world standings rodeo; no rodeo type row is seeded for it.
        /// </summary>
        World = 26,

        /// <summary>
        /// A live goal field rodeo; no rodeo type row is seeded for it.
        /// </summary>
        LiveGoalField = 27,

        /// <summary>
        /// BoysRodeo.
        /// </summary>
        BoysRodeo = 28,

        /// <summary>
        /// CultureRodeo: its reports are e-mailed (the toolbar's Email Reports).
        /// </summary>
        CultureRodeo = 29,
        HighPointWildHorseRace = 30,
        PendletonWestern = 31,
        BarrelsAndPoles = 32,
        Xc = 33
    }
}
