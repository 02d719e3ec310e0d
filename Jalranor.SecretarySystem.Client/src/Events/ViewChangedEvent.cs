using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when the shell is to show another screen.
    /// </summary>
    public class ViewChangedEvent
    {
        public ViewChangedEvent(ViewModelBase payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The screen to show.
        /// </summary>
        public ViewModelBase Payload { get; }
    }
}
