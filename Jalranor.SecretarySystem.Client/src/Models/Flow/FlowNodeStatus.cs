namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// Represents the status of a flow node
    /// </summary>
    public enum FlowNodeStatus
    {
        /// <summary>
        /// Not completed
        /// </summary>
        Pending,
        
        /// <summary>
        /// All entries have been run but not all are net scored
        /// </summary>
        InProgress,
        
        /// <summary>
        /// All entries scored and no warnings
        /// </summary>
        Completed,
        
        /// <summary>
        /// All entries have been run but with non-critical warnings
        /// </summary>
        Warning,
        
        /// <summary>
        /// Critical error that blocks next phase
        /// </summary>
        Error
    }
}
