using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.Helpers
{
    /// <summary>
    /// Finds the named elements of a screen's view and moves the keyboard focus to them, so view
    /// models can set the focus without knowing their views.
    /// </summary>
    public static class FocusManager
    {
        /// <summary>
        /// Focuses the element of the screen's view named like the property the expression reads;
        /// returns false when the view has no such element.
        /// </summary>
        public static bool SetFocus<T>(IViewAware screen, Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            if (member == null && property.Body is UnaryExpression unary)
            {
                member = unary.Operand as MemberExpression;
            }

            return member != null && SetFocus(screen, member.Member.Name);
        }

        /// <summary>
        /// Focuses the element of the screen's view with that name; returns false when the view has
        /// no such element. An element that is not loaded yet takes the focus once it is.
        /// </summary>
        public static bool SetFocus(IViewAware screen, string elementName)
        {
            var element = FindChild(screen, elementName);
            if (element == null)
            {
                return false;
            }

            Execute.OnUIThread(() =>
            {
                if (element.IsLoaded)
                {
                    element.Focus();
                    return;
                }

                RoutedEventHandler onLoaded = null;
                onLoaded = (sender, e) =>
                {
                    element.Loaded -= onLoaded;
                    element.Focus();
                };
                element.Loaded += onLoaded;
            });
            return true;
        }

        /// <summary>
        /// The element of the screen's view with that name, or null when the screen has no view or
        /// the view has no such element.
        /// </summary>
        public static FrameworkElement FindChild(IViewAware screen, string elementName)
        {
            if (screen == null || string.IsNullOrWhiteSpace(elementName))
            {
                return null;
            }

            FrameworkElement found = null;
            Execute.OnUIThread(() =>
            {
                if (screen.GetView() is FrameworkElement view)
                {
                    found = view.FindName(elementName) as FrameworkElement ?? FindChild(view, elementName);
                }
            });
            return found;
        }

        /// <summary>
        /// Searches the logical and visual children of the parent, nearest first, visiting each
        /// element once.
        /// </summary>
        private static FrameworkElement FindChild(DependencyObject parent, string elementName)
        {
            var visited = new HashSet<DependencyObject> { parent };
            var pending = new Queue<DependencyObject>();
            pending.Enqueue(parent);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                foreach (var child in Children(current))
                {
                    if (!visited.Add(child))
                    {
                        continue;
                    }
                    if (child is FrameworkElement element && element.Name == elementName)
                    {
                        return element;
                    }
                    pending.Enqueue(child);
                }
            }

            return null;
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject dependencyChild)
                {
                    yield return dependencyChild;
                }
            }

            if (parent is Visual || parent is Visual3D)
            {
                var count = VisualTreeHelper.GetChildrenCount(parent);
                for (var i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }
    }
}
