// Stands in for Caliburn.Micro 3's ActionExecutionContext (package not served here).
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// What a view-model method called from a view event gets as its $executionContext argument.
    /// </summary>
    public class ActionExecutionContext
    {
        /// <summary>
        /// The element whose event called the method.
        /// </summary>
        public FrameworkElement Source { get; set; }

        /// <summary>
        /// The event's arguments.
        /// </summary>
        public object EventArgs { get; set; }

        /// <summary>
        /// The view the source element belongs to.
        /// </summary>
        public DependencyObject View { get; set; }
    }
}
