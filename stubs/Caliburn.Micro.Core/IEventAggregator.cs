// Stands in for Caliburn.Micro 3's IEventAggregator (package not served here).
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// Passes messages from publishers to the subscribed handlers.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Subscribes every IHandle of the subscriber.
        /// </summary>
        void Subscribe(object subscriber);

        /// <summary>
        /// Removes the subscriber.
        /// </summary>
        void Unsubscribe(object subscriber);

        /// <summary>
        /// Delivers the message to every subscriber that handles its type; marshal runs the
        /// delivery (on the UI thread, in the background, or at once).
        /// </summary>
        void Publish(object message, Action<System.Action> marshal);
    }
}
