namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// Represents the type of node in the flow graph
    /// </summary>
    public enum FlowNodeType
    {
        /// <summary>
        /// Standard pen/round node
        /// </summary>
        Default,
        
        /// <summary>
        /// Bracket node that combines multiple events
        /// </summary>
        Bracket,
        
        /// <summary>
        /// Node representing advancement criteria
        /// </summary>
        Advancement,
        
        /// <summary>
        /// Node for special rounds (S4, etc.)
        /// </summary>
        SpecialRound,
        
        /// <summary>
        /// Node for priority 99 custom order rules
        /// </summary>
        OrderRule
    }
}
