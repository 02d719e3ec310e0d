// Stands in for the ToastNotifications.Messages package (not served here): the four message types
// and the Show* extensions.
using System.Windows.Media;
using ToastNotifications.Core;
using ToastNotifications.Messages.Error;
using ToastNotifications.Messages.Information;
using ToastNotifications.Messages.Success;
using ToastNotifications.Messages.Warning;

namespace ToastNotifications.Messages
{
    public static class MessageExtensions
    {
        /// <summary>
        /// The message is built here, before Notify is called, unlike ToastNotifications, whose
        /// Show* extensions hand Notify a function that creates the message.
        /// </summary>
        public static void ShowSuccess(this Notifier notifier, string message, MessageOptions displayOptions = null)
        {
            notifier.Notify(new SuccessMessage(message, displayOptions));
        }

        public static void ShowInformation(this Notifier notifier, string message, MessageOptions displayOptions = null)
        {
            notifier.Notify(new InformationMessage(message, displayOptions));
        }

        public static void ShowWarning(this Notifier notifier, string message, MessageOptions displayOptions = null)
        {
            notifier.Notify(new WarningMessage(message, displayOptions));
        }

        public static void ShowError(this Notifier notifier, string message, MessageOptions displayOptions = null)
        {
            notifier.Notify(new ErrorMessage(message, displayOptions));
        }
    }
}

namespace ToastNotifications.Messages.Success
{
    public class SuccessMessage : NotificationBase
    {
        public SuccessMessage(string message, MessageOptions options)
            : base(message, options)
        {
        }

        protected override Color Accent => Color.FromRgb(0x51, 0xA3, 0x51);
    }
}

namespace ToastNotifications.Messages.Information
{
    public class InformationMessage : NotificationBase
    {
        public InformationMessage(string message, MessageOptions options)
            : base(message, options)
        {
        }

        protected override Color Accent => Color.FromRgb(0x2F, 0x96, 0xB4);
    }
}

namespace ToastNotifications.Messages.Warning
{
    public class WarningMessage : NotificationBase
    {
        public WarningMessage(string message, MessageOptions options)
            : base(message, options)
        {
        }

        protected override Color Accent => Color.FromRgb(0xF8, 0x94, 0x06);
    }
}

namespace ToastNotifications.Messages.Error
{
    public class ErrorMessage : NotificationBase
    {
        public ErrorMessage(string message, MessageOptions options)
            : base(message, options)
        {
        }

        protected override Color Accent => Color.FromRgb(0xBD, 0x36, 0x2F);
    }
}
