namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Team Type Ids
    /// </summary>
    public enum TeamTypeIds
    {
        /// <summary>
        /// Unknown Type
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Event
        /// </summary>
        Event = 1,

        /// <summary>
        /// Mixed Event
        /// </summary>
        MixedEvent = 2,

        /// <summary>
        /// Champions Challenge
        /// </summary>
        ChampionsChallenge = 3,

        /// <summary>
        /// Circuit
        /// </summary>
        Circuit = 4,

        /// <summary>
        /// A team downloaded from the ZENSAVAN (web) server.
        /// </summary>
        ZENSAVAN = 5,

        /// <summary>
        /// Hotshot.
        /// </summary>
        Hotshot = 6,
        Default = 7,
        Relay = 8,
        NitroIndividual = 9,
        Special = 10,
        CrossFire = 11
    }
}
