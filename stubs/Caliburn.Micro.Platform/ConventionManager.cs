// Stands in for Caliburn.Micro 3's ConventionManager (package not served here): binds the x:Name
// of each view element to the view model member of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// The naming conventions: an element named like a view-model method calls it from the
    /// element's default event (with a Can&lt;Name&gt; property enabling the element); an element named
    /// like a property (Parent_Child for a nested one) binds its default property to it.
    /// </summary>
    public static class ConventionManager
    {
        /// <summary>
        /// Finds the public instance property of that name, ignoring case; an exact match wins, and
        /// a property redeclared lower in the hierarchy hides the one above.
        /// </summary>
        public static PropertyInfo GetPropertyCaseInsensitive(Type type, string propertyName)
        {
            // This stub gives null for a null type or an empty name, and prefers an exact match
            // when two properties differ only in case. Caliburn.Micro's version calls
            // Type.GetProperty with IgnoreCase, which throws on a null name and throws
            // AmbiguousMatchException when two properties differ only in case.
            if (type == null || string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            var types = new List<Type> { type };
            if (type.IsInterface)
            {
                types.AddRange(type.GetInterfaces());
            }

            var candidates = types
                .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                .Where(p => p.GetIndexParameters().Length == 0 &&
                            string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            return candidates
                .OrderBy(p => p.Name == propertyName ? 0 : 1)
                .ThenBy(p => Depth(type, p.DeclaringType))
                .FirstOrDefault();
        }

        /// <summary>
        /// Binds each named element of the view to the model's method or property of that name.
        /// </summary>
        internal static void ApplyConventions(object model, FrameworkElement view)
        {
            var modelType = model.GetType();
            foreach (var element in ViewModelBinder.FindNamedElements(view).Values)
            {
                var method = ActionInvoker.FindMethod(modelType, element.Name, null);
                if (method != null)
                {
                    BindAction(model, element, method, view);
                }
                else
                {
                    BindProperty(modelType, element);
                }
            }
        }

        /// <summary>
        /// The event an element calls its method from, when no event is named.
        /// </summary>
        internal static string DefaultEvent(FrameworkElement element)
        {
            switch (element)
            {
                case ButtonBase _:
                case MenuItem _:
                    return "Click";
                case TextBox _:
                    return "TextChanged";
                case PasswordBox _:
                    return "PasswordChanged";
                case Selector _:
                    return "SelectionChanged";
                case RangeBase _:
                    return "ValueChanged";
                case DatePicker _:
                    return "SelectedDateChanged";
                default:
                    return "Loaded";
            }
        }

        /// <summary>
        /// The value an element gives when a method parameter is named after it.
        /// </summary>
        internal static object ElementValue(FrameworkElement element)
        {
            switch (element)
            {
                case ToggleButton toggle:
                    return toggle.IsChecked;
                case TextBox textBox:
                    return textBox.Text;
                case PasswordBox passwordBox:
                    return passwordBox.Password;
                case TextBlock textBlock:
                    return textBlock.Text;
                case Selector selector:
                    return selector.SelectedItem;
                case RangeBase range:
                    return range.Value;
                case DatePicker datePicker:
                    return datePicker.SelectedDate;
                // A Button or other ContentControl gives its Content here. Caliburn.Micro's
                // conventions give the DataContext of ButtonBase and ContentControl elements as
                // the value of a parameter named after them.
                case ContentControl contentControl:
                    return contentControl.Content;
                default:
                    return element.DataContext;
            }
        }

        private static void BindAction(object model, FrameworkElement element, MethodInfo method, FrameworkElement view)
        {
            ActionInvoker.Attach(element, DefaultEvent(element), method.Name, null, () => model, view);

            var guard = GetPropertyCaseInsensitive(model.GetType(), "Can" + method.Name);
            if (guard != null && guard.PropertyType == typeof(bool) &&
                BindingOperations.GetBindingBase(element, UIElement.IsEnabledProperty) == null)
            {
                BindingOperations.SetBinding(element, UIElement.IsEnabledProperty,
                    new Binding(guard.Name) { Source = model, Mode = BindingMode.OneWay });
            }
        }

        private static void BindProperty(Type modelType, FrameworkElement element)
        {
            // Parent_Child names the property Child of the property Parent.
            var ownerType = modelType;
            PropertyInfo property = null;
            var parts = new List<string>();
            foreach (var segment in element.Name.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (property != null)
                {
                    ownerType = property.PropertyType;
                }
                property = GetPropertyCaseInsensitive(ownerType, segment);
                if (property == null)
                {
                    return;
                }
                parts.Add(property.Name);
            }
            if (property == null)
            {
                return;
            }

            var path = string.Join(".", parts);
            var parentPath = string.Join(".", parts.Take(parts.Count - 1));
            var writable = property.CanWrite && property.GetSetMethod() != null;

            switch (element)
            {
                case ToggleButton _:
                    SetBinding(element, ToggleButton.IsCheckedProperty, path, writable);
                    break;
                case ButtonBase _:
                    SetBinding(element, FrameworkElement.DataContextProperty, path, false);
                    break;
                case MenuItem _:
                    SetBinding(element, ItemsControl.ItemsSourceProperty, path, false);
                    break;
                case TextBox _:
                    SetBinding(element, TextBox.TextProperty, path, writable, UpdateSourceTrigger.PropertyChanged);
                    break;
                case TextBlock _:
                    SetBinding(element, TextBlock.TextProperty, path, false);
                    break;
                case Label _:
                    SetBinding(element, ContentControl.ContentProperty, path, false);
                    break;
                case Selector selector:
                    SetBinding(element, ItemsControl.ItemsSourceProperty, path, false);
                    BindSelectedItem(selector, ownerType, property.Name, parentPath);
                    ApplyItemTemplate(selector, property.PropertyType);
                    break;
                case ItemsControl itemsControl:
                    SetBinding(element, ItemsControl.ItemsSourceProperty, path, false);
                    ApplyItemTemplate(itemsControl, property.PropertyType);
                    break;
                case ContentControl _:
                    // This stub binds View.Model when the property's type looks like a view model.
                    // Caliburn.Micro's ContentControl convention binds View.Model whenever the
                    // element has no ContentTemplate, and Content otherwise, whatever the
                    // property's type.
                    SetBinding(element,
                        IsViewModel(property.PropertyType) ? View.ModelProperty : ContentControl.ContentProperty,
                        path, false);
                    break;
                case Image _:
                    SetBinding(element, Image.SourceProperty, path, false);
                    break;
                case RangeBase _:
                    SetBinding(element, RangeBase.ValueProperty, path, writable);
                    break;
                case DatePicker _:
                    SetBinding(element, DatePicker.SelectedDateProperty, path, writable);
                    break;
                case PasswordBox _:
                    // PasswordBox.Password cannot be bound.
                    break;
                default:
                    SetBinding(element, FrameworkElement.DataContextProperty, path, false);
                    break;
            }
        }

        /// <summary>
        /// Binds SelectedItem to Selected&lt;Singular&gt;, Active&lt;Singular&gt; or Current&lt;Singular&gt;,
        /// whichever the model has.
        /// </summary>
        private static void BindSelectedItem(Selector selector, Type ownerType, string collectionName, string parentPath)
        {
            foreach (var prefix in new[] { "Selected", "Active", "Current" })
            {
                foreach (var singular in Singulars(collectionName))
                {
                    var selected = GetPropertyCaseInsensitive(ownerType, prefix + singular);
                    if (selected == null)
                    {
                        continue;
                    }
                    var path = string.IsNullOrEmpty(parentPath) ? selected.Name : parentPath + "." + selected.Name;
                    SetBinding(selector, Selector.SelectedItemProperty, path, selected.CanWrite && selected.GetSetMethod() != null);
                    return;
                }
            }
        }

        /// <summary>
        /// This stub tries several singular forms in turn, for example Boxes gives Box, then Boxe,
        /// then Boxes. Caliburn.Micro's Singularize yields a single form: it turns a trailing "ies"
        /// into "y" and otherwise trims trailing s characters, so Boxes becomes Boxe.
        /// </summary>
        private static IEnumerable<string> Singulars(string name)
        {
            if (name.EndsWith("ies", StringComparison.Ordinal))
            {
                yield return name.Substring(0, name.Length - 3) + "y";
            }
            if (name.EndsWith("es", StringComparison.Ordinal))
            {
                yield return name.Substring(0, name.Length - 2);
            }
            if (name.EndsWith("s", StringComparison.Ordinal))
            {
                yield return name.Substring(0, name.Length - 1);
            }
            yield return name;
        }

        /// <summary>
        /// Items that are view models are shown in their own views.
        /// </summary>
        private static void ApplyItemTemplate(ItemsControl itemsControl, Type collectionType)
        {
            if (itemsControl is DataGrid ||
                itemsControl.ItemTemplate != null ||
                itemsControl.ItemTemplateSelector != null ||
                !string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                return;
            }

            var itemType = collectionType.GetInterfaces()
                .Concat(new[] { collectionType })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();
            if (itemType == null || itemType == typeof(object) || !IsViewModel(itemType))
            {
                return;
            }

            var viewTemplate = ViewTemplate();
            if (itemsControl is TabControl tabControl)
            {
                // Tabs show the model's DisplayName as the header and its view as the content.
                var header = new FrameworkElementFactory(typeof(TextBlock));
                header.SetBinding(TextBlock.TextProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });
                tabControl.ItemTemplate = new DataTemplate { VisualTree = header };
                if (tabControl.ContentTemplate == null)
                {
                    tabControl.ContentTemplate = viewTemplate;
                }
                return;
            }
            itemsControl.ItemTemplate = viewTemplate;
        }

        private static DataTemplate ViewTemplate()
        {
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.SetBinding(View.ModelProperty, new Binding());
            host.SetValue(Control.IsTabStopProperty, false);
            return new DataTemplate { VisualTree = host };
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty property, string path, bool twoWay,
            UpdateSourceTrigger trigger = UpdateSourceTrigger.Default)
        {
            if (BindingOperations.GetBindingBase(element, property) != null)
            {
                return;
            }
            BindingOperations.SetBinding(element, property, new Binding(path)
            {
                Mode = twoWay ? BindingMode.TwoWay : BindingMode.OneWay,
                UpdateSourceTrigger = trigger
            });
        }

        /// <summary>
        /// A type whose values are shown in their own views: a view model, or object (what a
        /// conductor's ActiveItem is).
        /// </summary>
        private static bool IsViewModel(Type type)
        {
            return type == typeof(object) ||
                   typeof(IViewAware).IsAssignableFrom(type) ||
                   type.Name.EndsWith("ViewModel", StringComparison.Ordinal);
        }

        private static int Depth(Type type, Type declaringType)
        {
            var depth = 0;
            for (var t = type; t != null && t != declaringType; t = t.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }
}
