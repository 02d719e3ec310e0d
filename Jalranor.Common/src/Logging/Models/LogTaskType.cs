/*
 * Names the application task that a log entry concerns, passed as the taskType argument to the
 * ILogger Audit, Debug, Info, Warn and Error overloads.
 */
namespace Jalranor.Common.Logging.Models
{
    public enum LogTaskType
    {
        /// <summary>
        /// Every member has an explicit value from 1 to 30, so adding a member elsewhere shifts no
        /// stored number, and no member is 0.
        /// </summary>
        AcceptPayment = 1,
        ContestantTurnout = 2,
        RodeoConfig = 3,
        Download = 4,
        Restore = 5,
        PayoutOverride = 6,
        SaveContractPersonnel = 7,
        AddStockToRodeo = 8,
        RemoveStockFromRodeo = 9,
        RemoveContractorFromRodeo = 10,
        DeleteContractorRecord = 11,
        PointsMaintenance = 12,
        StockMaintenance = 13,
        ContractorMaintenance = 14,
        AddPersonnelToRodeo = 15,
        RemovePersonnelFromRodeo = 16,
        TeamConfig = 17,
        /// <summary>
        /// Unknown is 18 rather than 0, so a LogTaskType left at its default holds 0, which matches
        /// no named member.
        /// </summary>
        Unknown = 18,
        Launcher = 19,
        DrawMaintenance = 20,
        Upload = 21,
        Archive = 22,
        TurnoutTradeProcessLog = 23,
        TurnoutTradeNotifications = 24,
        PlacementTradeList = 25,
        FlowConfiguration = 26,

        /// <summary>
        /// Services.
        /// </summary>
        Services = 27,

        /// <summary>
        /// Rodeos.
        /// </summary>
        Rodeos = 28,
        FINANCIALCONFIGURATION = 29,
        Software = 30
    }
}
