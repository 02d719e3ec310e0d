namespace Jalranor.Common.Enum
{
    /// <summary>
    /// StockContractor, StockContractorEventConfiguration and RodeoStock objects may be in different node sets for 
    /// different types of resultant entries in the process list.  For example, a rodeo stock may be in a contestant entry node set.
    /// A different rodeo stock may be in a reride node set.
    /// </summary>
    public enum StockEntryType
    {
        /// <summary>
        /// ContestantEntry is zero, so an unset entry type counts as a contestant entry.
        /// </summary>
        ContestantEntry = 0,
        RerideEntry = 1,
        ExhibitEntry = 2,
        ExtraRide = 3
    }
}
