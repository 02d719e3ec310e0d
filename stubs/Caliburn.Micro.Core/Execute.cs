// Stands in for Caliburn.Micro 3's Execute (package not served here): runs work on the UI thread.
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs actions on the UI thread. Without a UI (no marshaller set, as in the tests) the action
    /// runs at once on the calling thread.
    /// </summary>
    public static class Execute
    {
        /// <summary>
        /// Set by the WPF part to the application's dispatcher: it runs the action at once when
        /// already on the UI thread, otherwise on the UI thread, waiting for it to finish.
        /// </summary>
        public static Action<System.Action> UIThreadMarshaller { get; set; }

        /// <summary>
        /// Runs the action on the UI thread and returns when it has run.
        /// </summary>
        public static void OnUIThread(this System.Action action)
        {
            var marshaller = UIThreadMarshaller;
            if (marshaller == null)
            {
                action();
                return;
            }
            marshaller(action);
        }
    }
}
