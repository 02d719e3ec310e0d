// Stands in for Caliburn.Micro 3's ViewLocator (package not served here).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds the view for a view model by name: Xxx.ViewModels.FooViewModel is shown by
    /// Xxx.Views.FooView (with a context, by Xxx.Views.Foo.Context).
    /// </summary>
    public static class ViewLocator
    {
        private static readonly ConcurrentDictionary<string, Type> ViewTypes = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Returns the view for the model: the one it already has when that is free to be shown
        /// again, else a new one.
        /// </summary>
        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
        {
            if (model is IViewAware viewAware &&
                viewAware.GetView(context) is FrameworkElement existing &&
                !(existing is Window) &&
                existing.Parent == null &&
                VisualTreeHelper.GetParent(existing) == null)
            {
                return existing;
            }
            return LocateForModelType(model.GetType(), displayLocation, context);
        };

        /// <summary>
        /// Creates the view for a model type; a missing view shows a message saying so.
        /// </summary>
        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            if (viewType == null)
            {
                return new TextBlock { Text = $"Cannot find a view for {modelType.FullName}." };
            }
            return GetOrCreateViewType(viewType);
        };

        /// <summary>
        /// The view type named after the model type, searched in the model's assembly first.
        /// </summary>
        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var viewName = ViewNameFor(modelType.FullName, context as string);
            if (viewName == null)
            {
                return null;
            }
            return ViewTypes.GetOrAdd(viewName, name =>
                modelType.Assembly.GetType(name) ??
                AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(name))
                    .FirstOrDefault(t => t != null));
        };

        /// <summary>
        /// Creates the view; a view whose constructor does not load its XAML has it loaded here.
        /// </summary>
        public static Func<Type, UIElement> GetOrCreateViewType = viewType =>
        {
            if (viewType.IsInterface || viewType.IsAbstract || !typeof(UIElement).IsAssignableFrom(viewType))
            {
                return new TextBlock { Text = $"Cannot create a view of type {viewType.FullName}." };
            }

            var view = (UIElement)Activator.CreateInstance(viewType);
            var initialize = viewType.GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            initialize?.Invoke(view, null);
            return view;
        };

        private static string ViewNameFor(string modelName, string context)
        {
            if (modelName == null || !modelName.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                return null;
            }

            // Xxx.ViewModels.FooViewModel -> Xxx.Views.FooView.
            var name = modelName.Replace(".ViewModels.", ".Views.");
            name = name.Substring(0, name.Length - "Model".Length);
            if (!string.IsNullOrEmpty(context))
            {
                if (name.EndsWith("View", StringComparison.Ordinal))
                {
                    name = name.Substring(0, name.Length - "View".Length);
                }
                name = name + "." + context;
            }
            return name;
        }
    }
}
