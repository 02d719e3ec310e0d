namespace Jalranor.Common.Enum
{
    /// <summary>
    /// The action recorded in the turnout/trade process log
    /// </summary>
    public enum TurnoutTradeProcessLogActionType
    {
        /// <summary>
        /// New actions go at the end so logged numbers keep their meaning.
        /// </summary>
        Unknown = 0,
        Turnout = 1,
        TurnoutRemoval = 2,
        Trade = 3,
        Move = 4,
        Add = 5,
        Delete = 6,
        Update = 7
    }
}
