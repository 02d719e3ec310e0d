// Stands in for Caliburn.Micro 3's WindowManager (package not served here).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows a view model in a window: its view is found by name and bound to it; a view that is
    /// not a window is put in one. The model is activated when shown, asked before the window
    /// closes (IGuardClose) and closed with it; its TryClose closes the window.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// The windows shown modally, whose DialogResult may be set.
        /// </summary>
        private static readonly HashSet<Window> Dialogs = new HashSet<Window>();

        static WindowManager()
        {
            Screen.CloseView = CloseView;
        }

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            Dialogs.Add(window);
            return window.ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        /// <summary>
        /// Locates and binds the view, puts it in a window, applies the settings and joins the
        /// window's life to the model's.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);

            var window = view as Window;
            var owner = InferOwner(window);
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    DataContext = rootModel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
                };
                if (rootModel is IHaveDisplayName)
                {
                    BindingOperations.SetBinding(window, Window.TitleProperty,
                        new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });
                }
            }
            if (owner != null)
            {
                window.Owner = owner;
            }

            // A position given in the settings is where the window opens.
            if (settings != null && !settings.Keys.Any(k => string.Equals(k, nameof(Window.WindowStartupLocation), StringComparison.OrdinalIgnoreCase)) &&
                settings.Keys.Any(k => string.Equals(k, nameof(Window.Left), StringComparison.OrdinalIgnoreCase) || string.Equals(k, nameof(Window.Top), StringComparison.OrdinalIgnoreCase)))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
            }

            ApplySettings(window, settings);

            (rootModel as IActivate)?.Activate();

            window.Closing += (sender, e) =>
            {
                if (rootModel is IGuardClose guard)
                {
                    guard.CanClose(canClose => e.Cancel = !canClose);
                }
            };
            window.Closed += (sender, e) =>
            {
                Dialogs.Remove(window);
                (rootModel as IDeactivate)?.Deactivate(true);
            };

            return window;
        }

        /// <summary>
        /// Sets each named window property to its value, converting it to the property's type.
        /// </summary>
        private static void ApplySettings(Window window, IDictionary<string, object> settings)
        {
            if (settings == null)
            {
                return;
            }

            foreach (var setting in settings)
            {
                var property = ConventionManager.GetPropertyCaseInsensitive(window.GetType(), setting.Key);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }

                var value = setting.Value;
                if (value != null && !property.PropertyType.IsInstanceOfType(value))
                {
                    var converter = TypeDescriptor.GetConverter(property.PropertyType);
                    value = converter.CanConvertFrom(value.GetType())
                        ? converter.ConvertFrom(value)
                        : Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                }
                property.SetValue(window, value);
            }
        }

        /// <summary>
        /// The active window (else the main window) of the application, when it is shown.
        /// </summary>
        private static Window InferOwner(Window window)
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }

            var owner = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            return owner != null && owner != window && owner.IsVisible ? owner : null;
        }

        /// <summary>
        /// Closes the window opened for the screen that shows the view; a dialog gets the result.
        /// </summary>
        private static bool CloseView(object screen, object view, bool? dialogResult)
        {
            var closed = false;
            Execute.OnUIThread(() =>
            {
                var window = view as Window ?? (view is DependencyObject element ? Window.GetWindow(element) : null);
                if (window == null || !ReferenceEquals(window.DataContext, screen))
                {
                    return;
                }

                closed = true;
                if (Dialogs.Contains(window) && dialogResult != null)
                {
                    window.DialogResult = dialogResult;
                }
                else
                {
                    window.Close();
                }
            });
            return closed;
        }
    }
}
