#region

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Enumeration to represent special go values
    /// </summary>
    public enum SpecialGoValues
    {
        /// <summary>
        /// Unknown go
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Semi-Final go
        /// </summary>
        Semifinal = 998,

        /// <summary>
        /// Final go
        /// </summary>
        Final = 999
    }
}
