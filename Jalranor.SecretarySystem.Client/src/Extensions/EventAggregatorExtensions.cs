using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.ViewModels;

// In the client's root namespace, so every client file finds these without a using, and the
// one-argument Publish is found before Caliburn.Micro's own where a file imports both.
namespace Jalranor.SecretarySystem.Client
{
    /// <summary>
    /// How the client publishes: messages go to their handlers on the UI thread, and screen
    /// changes go to the shell (AppViewModel handles ViewChangedEvent by showing the screen).
    /// </summary>
    public static class EventAggregatorExtensions
    {
        /// <summary>
        /// Delivers the message to its handlers on the UI thread, as they update what the views
        /// show.
        /// </summary>
        public static void Publish(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>
        /// Asks the shell to show the screen.
        /// </summary>
        public static void PublishViewChangedEvent(this IEventAggregator eventAggregator, ViewModelBase viewModel)
        {
            eventAggregator.Publish(new ViewChangedEvent(viewModel));
        }
    }
}
