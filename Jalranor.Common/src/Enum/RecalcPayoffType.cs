namespace Jalranor.Common.Enum
{
    /// <summary>
    /// the kind of recalcualtion to do when it fires
    /// </summary>
    public enum RecalcPayoffType
    {
        /// <summary>
        /// Not specified
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Aggregate
        /// </summary>
        Aggregate = 1,
        /// <summary>
        /// One Event CEIds
        /// </summary>
        OneEventCompetitionEventIds = 2,

        /// <summary>
        /// One Event Aggregate
        /// </summary>
        OneEventCompetitionEventIdsAndAggregate = 3,

        /// <summary>
        /// One event one entire go, plus aggregate
        /// </summary>
        OneEventAllGosAndAggregate = 4,

        /// <summary>
        /// All events all go plus aggregate
        /// If we are going to do this ultimate type, the count by section/go/event/competition needs to be saved somewhere
        /// at the end of the structure save.  This sort name really won't exist, until all of the peeps' their payoff info
        /// is loaded due to being in shorter versions of this recalc.  But we know if we are doing this such a big dismal,
        /// that the count by section/go/event/competition will absolutely be used.  Those counts are being calculated
        /// </summary>
        AllEventsAllGosAndAggregate = 5
    }
}
