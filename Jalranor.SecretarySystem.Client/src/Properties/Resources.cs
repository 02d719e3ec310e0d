namespace Jalranor.SecretarySystem.Client.Properties
{
    /// <summary>
    /// The client's message texts.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Title of the message shown when a contestant cannot be turned out because they already
        /// have points in every performance they are entered in.
        /// </summary>
        public static string ContestantAlreadyHasPointsTitle
        {
            get { return "Contestant Already Has Points"; }
        }

        /// <summary>
        /// The message itself; {0} is the contestant's published name.
        /// </summary>
        public static string ContestantAlreadyHasPointsMessage
        {
            get { return "{0} already has points in every performance entered, so cannot be turned out."; }
        }
    }
}
