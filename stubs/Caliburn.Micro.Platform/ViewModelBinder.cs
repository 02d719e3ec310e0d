// Stands in for Caliburn.Micro 3's ViewModelBinder (package not served here).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Joins a view to its model: the model becomes the view's DataContext, the view's named
    /// elements are bound by convention, and the model is told of its view.
    /// </summary>
    public static class ViewModelBinder
    {
        /// <summary>
        /// The model a view was bound to, so conventions are applied to a view once.
        /// </summary>
        private static readonly DependencyProperty BoundModelProperty = DependencyProperty.RegisterAttached(
            "BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
            {
                var alreadyBound = ReferenceEquals(element.GetValue(BoundModelProperty), viewModel);
                element.DataContext = viewModel;
                if (!alreadyBound)
                {
                    element.SetValue(BoundModelProperty, viewModel);
                    ConventionManager.ApplyConventions(viewModel, element);
                }

                // A window's title follows the model's display name; a title the window's XAML
                // gives is the name until the model names itself.
                if (element is Window window && viewModel is IHaveDisplayName haveDisplayName &&
                    BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                {
                    if (window.ReadLocalValue(Window.TitleProperty) != DependencyProperty.UnsetValue &&
                        haveDisplayName.DisplayName == viewModel.GetType().FullName)
                    {
                        haveDisplayName.DisplayName = window.Title;
                    }
                    BindingOperations.SetBinding(window, Window.TitleProperty,
                        new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });
                }
            }

            (viewModel as IViewAware)?.AttachView(view, context);
        }

        internal static bool IsBound(FrameworkElement element)
        {
            return element.GetValue(BoundModelProperty) != null;
        }

        /// <summary>
        /// The named elements of a view by name (the first of each name), not looking into the
        /// views of other models it holds.
        /// </summary>
        internal static Dictionary<string, FrameworkElement> FindNamedElements(FrameworkElement view)
        {
            var found = new Dictionary<string, FrameworkElement>(StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<object>(LogicalTreeHelper.GetChildren(view).Cast());
            while (pending.Count > 0)
            {
                if (!(pending.Dequeue() is DependencyObject current))
                {
                    continue;
                }
                if (current is FrameworkElement element)
                {
                    if (IsBound(element) || element is Window)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(element.Name) && !found.ContainsKey(element.Name))
                    {
                        found.Add(element.Name, element);
                    }
                }
                foreach (var child in LogicalTreeHelper.GetChildren(current))
                {
                    pending.Enqueue(child);
                }
            }
            return found;
        }

        private static IEnumerable<object> Cast(this System.Collections.IEnumerable items)
        {
            foreach (var item in items)
            {
                yield return item;
            }
        }
    }
}
