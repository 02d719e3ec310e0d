namespace Jalranor.Common.Enum
{
	/// <summary>
	/// Each member of this array corresponds to one of the items in Jalranor.Common.Data.Contexts/ContextPartialImplementation.Save.cs
	/// so ensure those files are kept up to date. Also should be updated at the PreviousActionType and NextActionType look up
	/// functions SetToProcessPartOne(), SetToProcessPartTwo, UnsetToProcessPartTwo, SetToProcessPartTwoWithAction, and SaveData().
	/// </summary>
	/// <remarks>List is alphabetical and index does not matter</remarks>
	public enum UploadAction
	{
        /// <summary>
        /// These contexts are complete or mostly complete as of initial startup of the this application (6/27/2013)
        /// Each member of this array corresponds to one of the items in Jalranor.Common.Data.Contexts/ContextPartialImplementation.Save.cs
        /// so ensure those files are kept up to date. Also should be updated at the PreviousActionType and NextActionType look up
        /// functions SetToProcessPartOne(), SetToProcessPartTwo, UnsetToProcessPartTwo, SetToProcessPartTwoWithAction, and SaveData().
        /// </summary>

        AddedWinnings = 0,

        /// <summary>
        /// Number 1 is not used, so don't fill it or renumber around it.
        /// </summary>
        AggregateData = 2,

        ApplicationLog = 3,

        ApplicationLogDetail = 4,

        ApplicationSetting = 5,

        Competition = 6,

        CompetitionEvent = 7,

        CompetitionEventFlow = 8,

        CompetitionEventFlowOverride = 9,

        CompetitionFlow = 10,

        ContestantEvent = 11,

        Contractor = 12,

        ContractPersonnel = 13,

        EventConfiguration = 14,

        EventEntry = 15,

        EventFeeConfiguration = 16,

        EventMoneyConfiguration = 17,

        ExhibitEntry = 18,

        Fee = 19,

        Member = 20,

        Payment = 21,

        Phone = 22,

        /// <summary>
        /// Queue and the ApplicationLog entries have no RestoreAction counterpart.
        /// </summary>
        Queue = 23,

        RealTimeScoringItem = 24,

        ReplacementContestant = 25,

        ReplacementHistory = 26,

        RerideEntry = 27,

        RerideHistory = 28,

        RideResult = 29,

        Rodeo = 30,

        RodeoStock = 31,

        RodeoStockContractor = 32,

        RodeoStockContractorEventConfiguration = 33,

        /// <summary>
        /// Numbers 34 to 36 are not used; don't fill them in or shift later values.
        /// </summary>
        RuleSetPayoffMaster = 37,

        RuleSetPayoffMasterOverride = 38,

        RulesetPayoffOverride = 39,

        RuleSetPayoffPercentage = 40,

        RuleSetPayoffPercentageOverride = 41,

        RuleSetPayoffPlaces = 42,

        RuleSetPayoffPlacesOverride = 43,

        Standing = 44,

        Stock = 45,

        Team = 46,

        TeamMember = 47,

        TradeHistory = 48,

        TurnoutCode = 49,

        /// <summary>
        /// Despite the remark that index does not matter, the values differ from RestoreAction and
        /// SaveType. Map between them by name.
        /// </summary>
        UserSetting = 50,

        /// <summary>
        /// AddressListUpload.
        /// </summary>
        AddressListUpload = 51,

        /// <summary>
        /// RuleSet.
        /// </summary>
        RuleSet = 52,

        /// <summary>
        /// RuleSetEventBracketConfiguration.
        /// </summary>
        RuleSetEventBracketConfiguration = 53,

        /// <summary>
        /// RuleSetGoPositionDefault.
        /// </summary>
        RuleSetGoPositionDefault = 54
    }
}
