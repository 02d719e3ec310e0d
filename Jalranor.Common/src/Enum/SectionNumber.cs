namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Rides are grouped in sections (a.k.a. categories) and each section has its own
    /// order of ride (a.k.a. Go Round) and payoff percentages.
    /// </summary>
    public enum SectionNumber
    {
        /// <summary>
        /// None at zero means no section; sections count from 1.
        /// </summary>
        None = 0,

        First = 1,

        Second = 2,

        Third = 3
    }
}
