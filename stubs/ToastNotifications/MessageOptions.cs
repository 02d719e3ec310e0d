// Stands in for ToastNotifications' MessageOptions (package not served here).
using System;

namespace ToastNotifications.Core
{
    /// <summary>
    /// What clicking a notification, or its close mark, does besides closing it.
    /// </summary>
    public class MessageOptions
    {
        /// <summary>
        /// Called when the notification's body is clicked.
        /// </summary>
        public Action<NotificationBase> NotificationClickAction { get; set; }

        /// <summary>
        /// Called when the close mark is clicked, before the notification closes.
        /// </summary>
        public Action<NotificationBase> CloseClickAction { get; set; }
    }
}
