/*
 * Names the kind of record a restore works on, numbered without gaps from one to fifty-six, with
 * Unknown and NotApplicable below that range. Many names also appear in UploadAction but with
 * other numbers: AddedWinnings is 7 here and 0 there. Mapping between the two must therefore go by
 * name rather than by casting.
 */
namespace Jalranor.Common.Enum
{
    /// <summary>
    /// The kind of record being restored
    /// </summary>
    public enum RestoreAction
    {
        /// <summary>
        /// NotApplicable sits at minus one, below Unknown, so default(RestoreAction) is Unknown
        /// rather than NotApplicable.
        /// </summary>
        NotApplicable = -1,
        Unknown = 0,
        Country = 1,
        State = 2,
        Event = 3,
        FeeCode = 4,
        TeamType = 5,
        FeeAdjustmentConfiguration = 6,
        AddedWinnings = 7,
        AggregateData = 8,
        ApplicationSetting = 9,
        Competition = 10,
        CompetitionEvent = 11,
        CompetitionEventFlow = 12,
        CompetitionEventFlowOverride = 13,
        CompetitionFlow = 14,
        ContestantEvent = 15,
        Contractor = 16,
        ContractPersonnel = 17,
        EventConfiguration = 18,
        EventEntry = 19,
        EventFeeConfiguration = 20,
        EventMoneyConfiguration = 21,
        ExhibitEntry = 22,
        Fee = 23,
        /// <summary>
        /// Payment is 24 and Member is 25 here, while UploadAction has Member at 20 and Payment at
        /// 21, which is another case of the same name carrying a different number.
        /// </summary>
        Payment = 24,
        Member = 25,
        Phone = 26,
        RealTimeScoringItem = 27,
        ReplacementHistory = 28,
        RerideEntry = 29,
        RerideHistory = 30,
        RideResult = 31,
        Rodeo = 32,
        RodeoStockContractor = 33,
        RodeoStockContractorEventConfiguration = 34,
        RodeoType = 35,
        RuleSetPayoffMaster = 36,
        RuleSetPayoffMasterOverride = 37,
        RulesetPayoffOverride = 38,
        RuleSetPayoffPercentage = 39,
        RuleSetPayoffPercentageOverride = 40,
        RuleSetPayoffPlaces = 41,
        RuleSetPayoffPlacesOverride = 42,
        Standing = 43,
        Stock = 44,
        Team = 45,
        TeamDetail = 46,
        TradeHistory = 47,
        TurnoutCode = 48,
        UserSetting = 49,
        ReplacementContestant = 50,
        TurnoutTradeProcessLog = 51,
        RodeoSeason = 52,
        RuleSet = 53,
        RuleSetEventBracketConfiguration = 54,
        RuleSetGoPositionDefaults = 55,
        RestoreTeamMember = 56
    }
}
