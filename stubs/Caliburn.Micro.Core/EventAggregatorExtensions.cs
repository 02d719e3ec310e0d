// Stands in for Caliburn.Micro's event aggregator extensions (package not served here).
namespace Caliburn.Micro
{
    /// <summary>
    /// The ways 001 and 002 publish messages.
    /// </summary>
    public static class EventAggregatorExtensions
    {
        /// <summary>
        /// Delivers the message on the UI thread and returns when every handler has run.
        /// </summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>
        /// Delivers the message with the default marshalling, the UI thread, as the handlers
        /// update what the views show.
        /// </summary>
        public static void Publish(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }
    }
}
