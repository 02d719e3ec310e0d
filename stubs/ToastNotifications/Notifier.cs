// Stands in for ToastNotifications' Notifier (package not served here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications
{
    /// <summary>
    /// Shows notifications stacked at the configured place and closes them as its lifetime
    /// supervisor decides.
    /// </summary>
    public class Notifier
    {
        private readonly Action<NotifierConfiguration> _configureAction;
        private readonly List<NotificationBase> _notifications = new List<NotificationBase>();
        private NotifierConfiguration _configuration;

        /// <summary>
        /// The configuration is made when the first notification is shown, so the windows it
        /// names (such as the main window) exist by then.
        /// </summary>
        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            _configureAction = configureAction ?? throw new ArgumentNullException(nameof(configureAction));
        }

        /// <summary>
        /// Shows the notification.
        /// </summary>
        public void Notify(NotificationBase notification)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(() =>
            {
                var configuration = Configuration();
                (configuration.Dispatcher ?? dispatcher).Invoke(() => Show(notification, configuration));
            });
        }

        private NotifierConfiguration Configuration()
        {
            if (_configuration == null)
            {
                var configuration = new NotifierConfiguration();
                _configureAction(configuration);
                _configuration = configuration;
            }
            return _configuration;
        }

        private void Show(NotificationBase notification, NotifierConfiguration configuration)
        {
            var window = notification.CreateWindow(configuration.PositionProvider.ParentWindow);
            notification.Closed += (sender, e) =>
            {
                _notifications.Remove(notification);
                configuration.LifetimeSupervisor.RemoveNotification(notification);
                Arrange(configuration);
            };

            // Placed off screen until its size is known.
            window.Left = -10000;
            window.Top = -10000;
            window.Show();
            _notifications.Add(notification);
            configuration.LifetimeSupervisor.PushNotification(notification);
            Arrange(configuration);
        }

        /// <summary>
        /// Stacks the open notifications, newest nearest the corner.
        /// </summary>
        private void Arrange(NotifierConfiguration configuration)
        {
            var stacked = 0.0;
            foreach (var notification in Enumerable.Reverse(_notifications))
            {
                var window = notification.Window;
                if (window == null)
                {
                    continue;
                }
                window.UpdateLayout();
                var position = configuration.PositionProvider.GetPosition(window.ActualHeight, stacked);
                window.Left = position.X;
                window.Top = position.Y;
                stacked += window.ActualHeight;
            }
        }
    }
}
