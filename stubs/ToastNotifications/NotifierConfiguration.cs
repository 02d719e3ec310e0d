// Stands in for ToastNotifications' NotifierConfiguration (package not served here).
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Core
{
    /// <summary>
    /// Where a notifier shows its notifications, how long they stay, and on which dispatcher.
    /// </summary>
    public class NotifierConfiguration
    {
        public IPositionProvider PositionProvider { get; set; }

        public INotificationsLifetimeSupervisor LifetimeSupervisor { get; set; }

        public Dispatcher Dispatcher { get; set; }
    }
}
