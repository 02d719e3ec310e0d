namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the status bar is to refresh its times and network state.
    /// </summary>
    public class RefreshStatusBarEvent
    {
        public RefreshStatusBarEvent(string payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The information text the status bar shows after refreshing.
        /// </summary>
        public string Payload { get; }
    }
}
