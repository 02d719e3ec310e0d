namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// Severity level for flow warnings
    /// </summary>
    public enum FlowWarningSeverity
    {
        /// <summary>
        /// Informational message, no action needed
        /// </summary>
        Info,
        
        /// <summary>
        /// Warning that should be reviewed, may indicate advancement issues
        /// </summary>
        Warning,
        
        /// <summary>
        /// Critical error that blocks progression
        /// </summary>
        Error
    }
}
