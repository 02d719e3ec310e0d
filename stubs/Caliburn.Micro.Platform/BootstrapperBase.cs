// Stands in for Caliburn.Micro 3's BootstrapperBase (package not served here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Starts the program: Initialize points Execute, the view hooks and IoC at this bootstrapper,
    /// runs Configure, and joins the application's Startup, Exit and unhandled-exception events to
    /// OnStartup, OnExit and OnUnhandledException.
    /// </summary>
    public class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        /// <summary>
        /// The application whose events are handled here.
        /// </summary>
        protected Application Application { get; set; }

        /// <summary>
        /// Runs once: sets up the UI thread, view and IoC hooks, then Configure.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;

            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            Execute.UIThreadMarshaller = action =>
            {
                if (dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    dispatcher.Invoke(action);
                }
            };
            ViewAware.WhenViewLoaded = WhenLoaded;

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;

            if (_useApplication && Application.Current != null)
            {
                Application = Application.Current;
                Application.Startup += OnApplicationStartup;
                Application.Exit += (sender, e) => OnExit(sender, e);
                Application.DispatcherUnhandledException += (sender, e) => OnUnhandledException(sender, e);
            }

            Configure();
        }

        /// <summary>
        /// Registers the program's services and view models.
        /// </summary>
        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Shows the root view model's view as the application's main window.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            DisplayRootViewFor(typeof(TViewModel), settings);
        }

        protected void DisplayRootViewFor(Type viewModelType, IDictionary<string, object> settings = null)
        {
            var rootModel = IoC.GetInstance(viewModelType, null);
            IoC.Get<IWindowManager>().ShowWindow(rootModel, null, settings);

            var application = Application ?? Application.Current;
            var window = application?.Windows.OfType<Window>().FirstOrDefault(w => ReferenceEquals(w.DataContext, rootModel));
            if (window != null)
            {
                application.MainWindow = window;
            }
        }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            // Windows shown before the main one (a splash dialog) must not end the application
            // when they close, so shutdown waits until OnStartup has shown the main window.
            var shutdownMode = Application.ShutdownMode;
            Application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            try
            {
                OnStartup(sender, e);
            }
            finally
            {
                Application.ShutdownMode = shutdownMode;
            }
        }

        private static void WhenLoaded(object view, System.Action action)
        {
            if (!(view is FrameworkElement element) || element.IsLoaded)
            {
                action();
                return;
            }

            RoutedEventHandler onLoaded = null;
            onLoaded = (sender, e) =>
            {
                element.Loaded -= onLoaded;
                action();
            };
            element.Loaded += onLoaded;
        }
    }
}
