// Stands in for ToastNotifications' position providers (package not served here).
using System.Linq;
using System.Windows;

namespace ToastNotifications.Position
{
    /// <summary>
    /// The corner of the parent window the notifications stack from.
    /// </summary>
    public enum Corner
    {
        TopLeft,
        BottomLeft
    }

    /// <summary>
    /// Places notifications on screen.
    /// </summary>
    public interface IPositionProvider
    {
        /// <summary>
        /// The window notifications belong to, when it is shown.
        /// </summary>
        Window ParentWindow { get; }

        /// <summary>
        /// The top-left point of a notification of that height placed after stackedHeight of
        /// notifications already shown.
        /// </summary>
        Point GetPosition(double height, double stackedHeight);
    }

    /// <summary>
    /// Stacks notifications from a left corner of a window, inset by the offsets: from the top
    /// corner downwards, from the bottom corner upwards.
    /// </summary>
    public class WindowPositionProvider : IPositionProvider
    {
        private readonly Window _parentWindow;
        private readonly Corner _corner;
        private readonly double _offsetX;
        private readonly double _offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            _parentWindow = parentWindow;
            _corner = corner;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        /// <summary>
        /// The given window while it is shown, else the application's main window, else the
        /// first shown window.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                if (_parentWindow != null && _parentWindow.IsVisible)
                {
                    return _parentWindow;
                }
                var application = Application.Current;
                if (application?.MainWindow != null && application.MainWindow.IsVisible)
                {
                    return application.MainWindow;
                }
                return application?.Windows.OfType<Window>().FirstOrDefault(w => w.IsVisible);
            }
        }

        public Point GetPosition(double height, double stackedHeight)
        {
            var area = ParentArea();
            var left = area.Left + _offsetX;
            var top = _corner == Corner.TopLeft
                ? area.Top + _offsetY + stackedHeight
                : area.Bottom - _offsetY - stackedHeight - height;
            return new Point(left, top);
        }

        /// <summary>
        /// The parent window's area on screen (the work area when maximized or when there is no
        /// window).
        /// </summary>
        private Rect ParentArea()
        {
            var parent = ParentWindow;
            if (parent == null || parent.WindowState == WindowState.Maximized)
            {
                return SystemParameters.WorkArea;
            }
            return new Rect(parent.Left, parent.Top, parent.ActualWidth, parent.ActualHeight);
        }
    }
}
