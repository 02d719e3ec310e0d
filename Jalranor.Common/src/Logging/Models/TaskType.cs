namespace Jalranor.Common.Logging.Models
{
    /// <summary>
    /// Defines the different kinds of tasks.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Accept Payment
        /// </summary>
        AcceptPayment = 1,        

        /// <summary>
        /// Contestant turnout
        /// </summary>
        ContestantTurnout = 2,

        /// <summary>
        /// Rodeo config
        /// </summary>
        RodeoConfig = 3,

        /// <summary>
        /// Download
        /// </summary>
        Download = 4,

        /// <summary>
        /// Restore
        /// </summary>
        Restore = 5,

        /// <summary>
        /// Payout Override
        /// </summary>
        PayoutOverride = 6,

        /// <summary>
        /// Save Contract Personnel
        /// </summary>
        SaveContractPersonnel = 7,

        /// <summary>
        /// Add Stock To Rodeo
        /// </summary>
        AddStockToRodeo = 8,

        /// <summary>
        /// Remove Stock From Rodeo
        /// </summary>
        RemoveStockFromRodeo = 9,

        /// <summary>
        /// remove contractor from rodeo
        /// </summary>
        RemoveContractorFromRodeo = 10,

        /// <summary>
        /// Delete contractor
        /// </summary>
        DeleteContractorRecord = 11,

        /// <summary>
        ///  points maintenance
        /// </summary>
        PointsMaintenance = 12,

        /// <summary>
        ///  stock maintenance
        /// </summary>
        StockMaintenance = 13,

        /// <summary>
        ///  contractor maintenance
        /// </summary>
        ContractorMaintenance = 14,

        /// <summary>
        /// Add personnel to rodeo 
        /// </summary>
        AddPersonnelToRodeo = 15,

        /// <summary>
        /// Remove personnel from rodeo
        /// </summary>
        RemovePersonnelFromRodeo = 16,

        /// <summary>
        /// Team config
        /// </summary>
        TeamConfig = 17,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 18,

        /// <summary>
        /// Launcher
        /// </summary>
        Launcher = 19,

        /// <summary>
        /// DRAW MAINTENANCE
        /// </summary>
        DrawMaintenance = 20,

        /// <summary>
        /// UPLOAD
        /// </summary>
        Upload = 21,

        /// <summary>
        /// ARCHIVE
        /// </summary>
        Archive = 22,

        /// <summary>
        /// Values are fixed numbers; Unknown is 18, not 0, so a default TaskType of 0 matches no
        /// member.
        /// </summary>
        TurnoutTradeProcessLog = 23,
        
        /// <summary>
        /// Turnout trade notifications.
        /// </summary>
        TurnoutTradeNotifications = 24,

        /// <summary>
        /// Placement trade list.
        /// </summary>
        PlacementTradeList = 25,

        /// <summary>
        /// Flow configuration; new members should take the next unused number so stored values keep
        /// their meaning.
        /// </summary>
        FlowConfiguration = 26
    }
}
