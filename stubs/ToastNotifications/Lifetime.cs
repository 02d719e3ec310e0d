// Stands in for ToastNotifications' lifetime supervisors (package not served here).
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications.Lifetime
{
    /// <summary>
    /// The most notifications shown at once.
    /// </summary>
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "At least one notification must be allowed.");
            }
            return new MaximumNotificationCount(count);
        }
    }

    /// <summary>
    /// Decides when shown notifications close.
    /// </summary>
    public interface INotificationsLifetimeSupervisor
    {
        /// <summary>
        /// Takes a notification that has just been shown.
        /// </summary>
        void PushNotification(NotificationBase notification);

        /// <summary>
        /// Forgets a notification that has closed.
        /// </summary>
        void RemoveNotification(NotificationBase notification);
    }

    /// <summary>
    /// Notifications stay until closed; past the maximum, the oldest closes.
    /// </summary>
    public class CountBasedLifetimeSupervisor : INotificationsLifetimeSupervisor
    {
        private readonly int _maximumCount;
        private readonly List<NotificationBase> _notifications = new List<NotificationBase>();

        public CountBasedLifetimeSupervisor(MaximumNotificationCount maximumNotificationCount)
        {
            _maximumCount = maximumNotificationCount.Count;
        }

        public virtual void PushNotification(NotificationBase notification)
        {
            _notifications.Add(notification);
            while (_notifications.Count > _maximumCount)
            {
                // Close raises the notifier's removal, which takes it off this list.
                var oldest = _notifications[0];
                _notifications.RemoveAt(0);
                oldest.Close();
            }
        }

        public virtual void RemoveNotification(NotificationBase notification)
        {
            _notifications.Remove(notification);
        }
    }

    /// <summary>
    /// Notifications close after their lifetime; past the maximum, the oldest closes at once.
    /// </summary>
    public class TimeAndCountBasedLifetimeSupervisor : CountBasedLifetimeSupervisor
    {
        private readonly TimeSpan _notificationLifetime;
        private readonly Dictionary<NotificationBase, DispatcherTimer> _timers = new Dictionary<NotificationBase, DispatcherTimer>();

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
            : base(maximumNotificationCount)
        {
            _notificationLifetime = notificationLifetime;
        }

        public override void PushNotification(NotificationBase notification)
        {
            var timer = new DispatcherTimer { Interval = _notificationLifetime };
            timer.Tick += (sender, e) => notification.Close();
            _timers[notification] = timer;
            timer.Start();
            base.PushNotification(notification);
        }

        public override void RemoveNotification(NotificationBase notification)
        {
            if (_timers.TryGetValue(notification, out var timer))
            {
                timer.Stop();
                _timers.Remove(notification);
            }
            base.RemoveNotification(notification);
        }
    }
}
