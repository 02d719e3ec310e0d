using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure.Interception;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Contracts;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Services;
using Jalranor.SecretarySystem.Client.Services.Contracts;
using Jalranor.SecretarySystem.Client.Services.Flow;
using Jalranor.SecretarySystem.Client.ViewModels;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client
{
    public class AppBootstrapper : BootstrapperBase
    {
        public AppBootstrapper()
            : base(true)
        {
            // Initialize runs Configure, and Configure replaces this container with a fresh one.
            // Everything registered comes from Configure.
            Container = new SimpleContainer();
            Initialize();
            // This is added once, after Initialize, and applies to every Entity Framework command
            // in the process.
            DbInterception.Add(new PerformanceDbCommandInterceptor(true));
        }
        public SplashScreenViewModel Splash { get; set; }
        public SimpleContainer Container { get; set; }

        protected override void Configure()
        {
            // Ensure .NET knows to use TLS 1.2 to communicate with Azure and other Internet resources,
            // even though at the time this was released, it is not default communication protocol.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // Get Instances and configuration.
            Container= new SimpleContainer();
            Container.Singleton<IWindowManager, WindowManager>();
            Container.Singleton<IEventAggregator, EventAggregator>();

			Container.Singleton<IDataLoggerService, DataLoggerService>();
		    // Per-request registration gives every resolve its own unit of work.
		    Container.PerRequest<ISecretarySystemUnitOfWork, SecretarySystemUnitOfWork>();

            // Register ViewModels
            RegisterViewModels();
            RegisterServices();

            PointsEntryLayout.Install();

		    // The data logger service has been registered above. It is injected wherever it is required so we can
		    // start the logger here and you should never need to access the Logger object directly.
		    var dataLogger = Container.GetInstance<IDataLoggerService>();
		    dataLogger.InitializeLogging(ApplicationBuildExtensions.ApplicationVersion().ToString());
		    // OnExit and OnUnhandledException reach the logger through this static. Logging must
		    // be initialized here, before any window opens.
		    LoggerService.Instance.DataLoggerService = dataLogger;
        }
        
        private void RegisterServices()
        {
            Container.Singleton<IFlowGraphBuilder, FlowGraphBuilder>();
            Container.Singleton<IFlowRuleFormatter, FlowRuleFormatter>();
            Container.Singleton<IFlowManualOverrideService, FlowManualOverrideService>();
            Container.Singleton<IFlowGraphLayoutService, FlowGraphLayoutService>();
            Container.Singleton<IFlowWarningService, FlowWarningService>();

            // This is registered explicitly before the assembly scan below.
            Container.RegisterSingleton(typeof(IRealTimeScoringService), null, typeof(RealTimeScoringService));

            // Other services just need the implementing class to be marked as inheriting its interface.
            var registeredServices = AppDomain.CurrentDomain.GetAssemblies()
                .Where(m => m.GetName().Name.EndsWith("Services"));
            foreach (var m in registeredServices)
            {
                var implementingTypes = m.GetTypes()
                    .Where(t => !t.IsInterface && !t.IsAbstract);
                foreach (var service in implementingTypes)
                {
                    var types = m.GetTypes().Where(t => (t.IsAssignableFrom(service) && t.IsInterface));
                    foreach(var t in types)
                    { 
                        Container.RegisterSingleton(t, null, service);
                    }
                }
            }
        }
        
        private void RegisterViewModels()
        {
            // For view models, we can choose if we want a single instance (singleton) or per "request" instances.
            // Any that implement IDisposable MUST be per "request" instances.
            var perRequestTypes = new[]
            {
                typeof(DialogViewModel),
                typeof(CompetitionFlowViewModel),
                typeof(EventCompetitionSelectionViewModel),
                typeof(SectionViewModel),
                typeof(ContestantAddViewModel),
                typeof(ContestantEventViewModel),
                typeof(ContestantReplacementViewModel),
                // Each report screen gets its own viewer host: a closed screen's old view keeps
                // the host it showed, and WPF shows an element in one place only.
                typeof(ReportViewModel),
            };

            // Every other view model is registered as a singleton.
            foreach (var m in Assembly.GetExecutingAssembly().GetTypes()
                .Where(m => m.Name.EndsWith("ViewModel") && !perRequestTypes.Contains(m)))
            {
                Container.RegisterSingleton(m, null, m);
            }

            foreach (var type in perRequestTypes)
            {
                Container.RegisterPerRequest(type, null, type);
            }
        }

        protected override object GetInstance(Type service, string key)
        {
            object instance = Container.GetInstance(service, key);
            if (instance != null)
                return instance;
            // A null resolve becomes an exception rather than a silent null.
            throw new InvalidOperationException("Could not locate any instances.");
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return Container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            Container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Only an exact, case-sensitive first argument of "LauncherStart" lets startup
            // continue. Without it the app shuts down and returns before the splash screen or any
            // window is created.
            if (e.Args.Length == 0 || e.Args[0] != "LauncherStart")
            {
                MessageBox.Show("Secretary System must be started from the Launcher.", "Failed Start", MessageBoxButton.OK);
                Application.Shutdown();
                return;
            }

            MakeMouseFocusWorkAsExpectedOnTextBoxes();

            var manager = IoC.Get<IWindowManager>();
            Splash = IoC.Get<SplashScreenViewModel>();

		    // WPF allows transparency only on a window with WindowStyle.None. The splash is
		    // borderless and hidden from the taskbar.
		    var settings = new Dictionary<string, object>
		    {
		        {"WindowStyle", WindowStyle.None},
		        {"ShowInTaskbar", false},
		        {"AllowsTransparency", true},
		        {"Background", Brushes.Transparent}
		    };

            // This blocks until the splash closes. Only a true result opens the main window; false
            // or null shuts the app down.
            bool? result = manager.ShowDialog(Splash, null, settings);
			if (result == true)
			{
                // Splash screen completed.
                dynamic uiSettings = GetSettings();
                DisplayRootViewFor<AppViewModel>(uiSettings);
            }
            else
            {
                // did not pass splash screen..block startup..force app shutdown.
                Application.Shutdown();
            }
        }

        /// <summary>
        /// Ensure TextBoxes do not require a double click to gain focus.
        /// </summary>
        private void MakeMouseFocusWorkAsExpectedOnTextBoxes()
        {
            // Activate mouse click focus for text boxes, because the default approach requires you click
            // twice any time you are refocusing the control.

            // Select text in a TextBox when it receives focus.
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
            // Focus from the keyboard or the mouse, and a double click, all select the whole text.
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText));
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText));
        }

        /// <summary>
        /// Enables mouse input focus.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject myDependencyObject = e.OriginalSource as UIElement;
            // The click may land on an element inside the TextBox's template, so the code walks up
            // the visual tree to the TextBox itself. A non-UIElement source gives null and skips
            // the walk.
            while (myDependencyObject != null && !(myDependencyObject is TextBox))
            {
                myDependencyObject = VisualTreeHelper.GetParent(myDependencyObject);
            };

            if (myDependencyObject != null)
            {
                var textBox = (TextBox)myDependencyObject;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and stop further processing of this click event.
                    textBox.Focus();
                    // Handling the first click stops it from placing the caret, which would
                    // otherwise undo the SelectAll run on focus.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Used to control mouse input focus for textboxes.
        /// </summary>
        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }

        /// <summary>
        /// On exit.
        /// </summary>
        protected override void OnExit(object sender, EventArgs e)
        {
            LoggerService.Instance.DataLoggerService.ShutdownLogging();
            base.OnExit(sender, e);
        }

        /// <summary>
        /// Returns window position and size.
        /// </summary>
        private static dynamic GetSettings()
        {
            var settingsService = IoC.Get<IApplicationSettingService>();

            // Apply UI preferences from state.
            var wa = SystemParameters.PrimaryScreenWidth;
            var ha = SystemParameters.PrimaryScreenHeight;

            // A missing or unparsable setting becomes 0, and decimals are truncated toward zero,
            // so "1024.7" gives 1024. The main window's size is read from the WindowWidth and
            // WindowHeight settings, which the shell saves when it closes.
            int w = (int)(IntegerUtil.ParseNullableDec(settingsService.GetApplicationSetting(ApplicationSettingType.WindowWidth).Result) ?? 0.0m);
            int h = (int)(IntegerUtil.ParseNullableDec(settingsService.GetApplicationSetting(ApplicationSettingType.WindowHeight).Result) ?? 0.0m);

            // The size is clamped to the primary screen, so a saved width of 2500 on a 1920-wide
            // screen becomes 1920.
            w = (int)Math.Min(w, wa);
            h = (int)Math.Min(h, ha);

            // An empty value or one that fails to parse leaves the window state as Normal.
            string rws = settingsService.GetApplicationSetting(ApplicationSettingType.WindowState).Result;
            var rw = WindowState.Normal;
            if (!string.IsNullOrWhiteSpace(rws))
            {
                bool failed;
                var parsedRw = EnumerateUtil.StringToEnum<WindowState>(rws, out failed);
                if (!failed)
                {
                    rw = parsedRw;
                }
            }

            int x = (int)(IntegerUtil.ParseNullableDec(settingsService.GetApplicationSetting(ApplicationSettingType.Left).Result) ?? 0.0m);
            int y = (int)(IntegerUtil.ParseNullableDec(settingsService.GetApplicationSetting(ApplicationSettingType.Top).Result) ?? 0.0m);

            // Both coordinates being -1 means "center on the primary screen". For example, with a
            // width of 1920 and w = 1200, x = (1920 - 1200) / 2 = 360. The int cast applies to the
            // difference, so the halving is integer division: 719 / 2 gives 359.
            if (x == -1 && y == -1)
            {
                x = (int)(wa - w) / 2;
                y = (int)(ha - h) / 2;
            }

            dynamic settings = new ExpandoObject();
            // Manual sizing makes the window keep the Width and Height set below instead of
            // resizing to its content.
            settings.SizeToContent = SizeToContent.Manual;
            settings.Left = x;
            settings.Top = y;
            settings.Height = h;
            settings.Width = w;
            settings.WindowState = rw;
            return settings;
        }

        /// <summary>
        /// Crashing without using this does not sensibly write
        /// the crash dump to the log file.
        /// </summary>
        protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LoggerService.Instance.Fatal(e.Exception);
            // The exception is logged before the base handler runs, so it is recorded whatever the
            // base does.
            base.OnUnhandledException(sender, e);
        }
    }
}
