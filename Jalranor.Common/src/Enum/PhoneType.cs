namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Phone Types
    /// </summary>
    public enum PhoneType
    {
        /// <summary>
        /// Mobile is zero, so an unset phone type defaults to Mobile.
        /// </summary>
        Mobile = 0,
        Main = 1,
        Home = 2,
        Office = 3,

        /// <summary>
        /// The type is not known.
        /// </summary>
        Unknown = 4
    }
}
