/*
 * Defines an attached bool property, AutoScroll, that scrolls a ScrollViewer to its bottom when
 * the property is set to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalranor.SecretarySystem.Client.DependencyProperties
{
    public static class ScrollHelper
    {
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.RegisterAttached("AutoScroll", typeof(bool),
                typeof(ScrollHelper), new PropertyMetadata(false, AutoScrollPropertyChanged));

        // The following methods are necessary to expose the XAML attribute to the getter and setter
        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool) obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so the scroll happens once per
        /// switch to true and not when content is added later. Targets that are not a ScrollViewer,
        /// and changes to false, are ignored.
        /// </summary>
        private static void AutoScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            if (scrollViewer != null && (bool) e.NewValue) scrollViewer.ScrollToBottom();
        }
    }
}
