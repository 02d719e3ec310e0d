// Stands in for ToastNotifications' NotificationBase (package not served here).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ToastNotifications.Core
{
    /// <summary>
    /// One notification: a small borderless window with the message, in the message type's
    /// colour, and a close mark.
    /// </summary>
    public abstract class NotificationBase
    {
        protected NotificationBase(string message, MessageOptions options)
        {
            Message = message;
            Options = options ?? new MessageOptions();
        }

        public string Message { get; }

        public MessageOptions Options { get; }

        /// <summary>
        /// The window showing the notification while it is open.
        /// </summary>
        internal Window Window { get; private set; }

        /// <summary>
        /// Raised once, when the notification closes.
        /// </summary>
        internal event EventHandler Closed;

        /// <summary>
        /// The colour of the message type.
        /// </summary>
        protected abstract Color Accent { get; }

        /// <summary>
        /// Closes the notification.
        /// </summary>
        public void Close()
        {
            var window = Window;
            if (window == null)
            {
                return;
            }
            window.Dispatcher.Invoke(() =>
            {
                if (Window == null)
                {
                    return;
                }
                Window = null;
                window.Close();
                Closed?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Builds the notification's window (not yet shown).
        /// </summary>
        internal Window CreateWindow(Window owner)
        {
            var text = new TextBlock
            {
                Text = Message,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            var closeMark = new TextBlock
            {
                Text = "\u2715",
                Foreground = Brushes.White,
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Cursor = Cursors.Hand
            };
            closeMark.MouseLeftButtonUp += (sender, e) =>
            {
                e.Handled = true;
                Options.CloseClickAction?.Invoke(this);
                Close();
            };
            DockPanel.SetDock(closeMark, Dock.Right);

            var panel = new DockPanel();
            panel.Children.Add(closeMark);
            panel.Children.Add(text);

            var border = new Border
            {
                Background = new SolidColorBrush(Accent),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 2, 0, 2),
                MaxWidth = 350,
                Child = panel
            };
            border.MouseLeftButtonUp += (sender, e) => Options.NotificationClickAction?.Invoke(this);

            Window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = border
            };
            if (owner != null && owner.IsVisible)
            {
                Window.Owner = owner;
            }
            return Window;
        }
    }
}
