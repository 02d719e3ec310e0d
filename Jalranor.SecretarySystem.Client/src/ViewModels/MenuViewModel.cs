/*
 * Drives the application's main menu. It exposes login-dependent flags and a report list for the
 * active rodeo's type so the view can bind to them, and it turns menu commands into view changes
 * through ChangeView or a modal dialog. The constructor subscribes the instance to the event
 * aggregator, so UserChangedEvent and WarnOnNavigationEvent reach its Handle methods; it also
 * overrides the base RodeoChangedEvent handler. Each handler raises property-change notifications
 * so bindings re-read the derived properties. Reports is cached and rebuilt lazily whenever the
 * active rodeo's type differs from the type it was last built for.
 */
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalranor.SecretarySystem.Client.Helpers;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Viewmodel for the application menu.
    /// </summary>
    public class MenuViewModel : ViewModelBase, Caliburn.Micro.IHandle<UserChangedEvent>, Caliburn.Micro.IHandle<WarnOnNavigationEvent>
    {
        /// <summary>
        /// Used only by ShowSettingsPage, which needs a window manager to open a modal dialog
        /// instead of swapping the current view.
        /// </summary>
        readonly Caliburn.Micro.IWindowManager _windowManager;
        /// <summary>
        /// Cache behind Reports; null means the next read rebuilds it from ReportService.
        /// </summary>
        IList<Report> _reports;

        public MenuViewModel(Caliburn.Micro.IWindowManager windowManager, IReportService reportService)
        {
            _windowManager = windowManager;
            // Without this subscription the Handle methods would never run, and the menu would
            // keep showing stale login and report state after events are published.
            EventAggregator.Subscribe(this);
            ReportService = reportService;
        }

        private Caliburn.Micro.IWindowManager WindowManager
        {
            get { return _windowManager; }
        }

        protected IReportService ReportService { get; }

        /// <summary>
        /// Rodeo type that _reports was built for. It starts null, so the first read with an active
        /// rodeo always counts as a type change.
        /// </summary>
        private RodeoTypeIds? previousRodeoType { get; set; } = null;
        /// <summary>
        /// Example: the list was built for type A and the active rodeo switches to type B. The
        /// getter sees A != B, clears the cache, fetches reports for (int)B, appends the email
        /// entry and records B. Further reads with type B return the same list. The setter leaves
        /// previousRodeoType unchanged, so assigning null forces a rebuild on the next read.
        /// </summary>
        public IList<Report> Reports
        {
            get
            {
                if (ActiveRodeo == null) return null;

                if (previousRodeoType != ActiveRodeo.RodeoTypeId)
                {
                    _reports = null;
                }

                if (_reports == null)
                {
                    // The Add below mutates the returned list, so the service must return a list
                    // that accepts additions.
                    _reports = ReportService.GetReports((int)ActiveRodeo.RodeoTypeId);

                    // Menu entry with no report file. ShowNestedReport sends an item with an empty
                    // CommandParameter and exactly this header text to the email settings view, so
                    // the two strings must stay identical.
                    _reports.Add(new Report() { Category = ReportCategory.Email, Title = "Email Report Settings" });
                    // Recorded only after the list is built, so an exception from GetReports
                    // leaves the cache marked for rebuild.
                    previousRodeoType = ActiveRodeo.RodeoTypeId;
                }

                return _reports;
            }
            set
            {
                _reports = value;
                NotifyOfPropertyChange(() => Reports);
            }
        }

        /// <summary>
        /// Gets the welcome message for the currently logged in user
        /// </summary>
        public string WelcomeMessage
        {
            get
            {
                string stagingEnvironmentIndicator = string.Empty;
                // Substring checks on the service URL pick a prefix. The first match wins, so a
                // URL containing both "stage" and "localhost" gets "STAGE ". A URL matching none
                // of the three gets no prefix.
                string application = Settings.ScoreServiceUrl;
                if (application.Contains("stage"))
                {
                    stagingEnvironmentIndicator = "STAGE ";
                }
                else if (application.Contains("localhost"))
                {
                    stagingEnvironmentIndicator = "LOCALHOST ";
                }
                else if (application.Contains("hotfix"))
                {
                    stagingEnvironmentIndicator = "HOTFIX ";
                }

                // Example: a staging URL with no user gives "STAGE You are not currently logged
                // in!"; a user on a plain URL gives "Welcome, " followed by the user name.
                return ApplicationState.CurrentUser == null
                    ? $"{stagingEnvironmentIndicator}You are not currently logged in!"
                    : $"{stagingEnvironmentIndicator}Welcome, {ApplicationState.UserName}";
            }
        }

        /// <summary>
        /// Gets whether a user is currently logged in
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                return ApplicationState.CurrentUser != null;
            }
        }

        /// <summary>
        /// Gets whether the user should be able to use online features; archiving, downloading, etc. 
        /// </summary>
        /// <remarks>Logged in, not guest user, internet connected.</remarks>
        public bool IsLoggedInAndOnline
        {
            // All three conditions must hold. The upload, archive, download and restore commands
            // check this before navigating.
            get { return ApplicationState.CurrentUser != null && ApplicationState.IsNetworkConnected && !ApplicationState.IsGuestUser; }
        }

        /// <summary>
        /// Gets if the user should see the configuration part of the menu.  For Guest users, maintenance is not allowed.
        /// </summary>
        public bool ShowMenuItem
        {
            get { return !ApplicationState.IsGuestUser; }
        }

        /// <summary>
        /// A user change can alter every derived property, so each one is re-announced to make the
        /// bindings call their getters again.
        /// </summary>
        public void Handle(UserChangedEvent message)
        {
            NotifyOfPropertyChange(() => WelcomeMessage);
            NotifyOfPropertyChange(() => LoggedIn);
            NotifyOfPropertyChange(() => IsLoggedInAndOnline);
            NotifyOfPropertyChange(() => ShowMenuItem);
            NotifyOfPropertyChange(() => Reports);
        }

        /// <summary>
        /// Only Reports depends on the rodeo. On re-read, the getter detects a changed rodeo type
        /// and refetches.
        /// </summary>
        public override void Handle(RodeoChangedEvent message)
        {
            NotifyOfPropertyChange(() => Reports);
        }

        /// <summary>
        /// Logs the user out
        /// </summary>
        public void Logout()
        {
            // The user is cleared before publishing, so subscribers, this instance included, see a
            // null user when the event arrives.
            ApplicationState.CurrentUser = null;
            EventAggregator.Publish(new UserChangedEvent(ApplicationState.CurrentUser));
            // Change from the normal login page because when the user click's logout they should not be
            // able to goback to their previous pages.
            ChangeView<LoginViewModel>();
        }


        /// <summary>
        /// Closes the application
        /// </summary>
        public void Exit()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Changes the view to Rodeo Selection
        /// </summary>
        public void Select()
        {
            ChangeView<SelectRodeoViewModel>();
        }

        public void RodeoConfig()
        {
            ChangeView<RodeoConfigurationViewModel>();
        }

        /// <summary>
        /// Performance
        /// </summary>
        public void PerfConfig()
        {
            ChangeView<PerformanceListViewModel>();
        }

        public void PersonnelConfiguration()
        {
            ChangeView<ContractPersonnelMaintenanceViewModel>();
        }

        /// <summary>
        /// Launches the turnouts and trades list
        /// </summary>
        public void TurnoutsAndTradesList()
        {
            // The data is refreshed on the resolved instance before it is shown;
            // PlacementTradeList follows the same pattern.
            var vm = Caliburn.Micro.IoC.Get<TurnoutsAndTradesListViewModel>();
            vm.UpdateTurnoutAndTradesData(false);
            ChangeView(vm);
        }

        public void PlacementTradeList()
        {
            var vm = Caliburn.Micro.IoC.Get<PlacementTradeListViewModel>();
            vm.UpdateTurnoutAndTradesData(false);
            ChangeView(vm);
        }

        /// <summary>
        /// Shows archive screen
        /// </summary>
        public void ShowRodeoArchive()
        {
            // When the check fails, the user gets a message and the current view stays.
            if (IsLoggedInAndOnline)
            {
                // Archive and upload share one view model type; the mode must be set before
                // ChangeView shows it.
                var vm = Caliburn.Micro.IoC.Get<RodeoUploadViewModel>();
                vm.RodeoUploadType = UploadType.Archive;
            
                ChangeView(vm);
            }
            else
            {
                ShowMessage("User must be connected to the internet, and not a guest user, to archive.");
            }
        }

        /// <summary>
        /// Shows upload screen
        /// </summary>
        public void ShowRodeoUpload()
        {
            if (IsLoggedInAndOnline)
            {
                var vm = Caliburn.Micro.IoC.Get<RodeoUploadViewModel>();
                vm.RodeoUploadType = UploadType.Upload;
                ChangeView(vm);
            }
            else
            {
                ShowMessage("User must be connected to the internet, and not a guest user, to upload.");
            }
        }

        /// <summary>
        /// Shows download screen.
        /// </summary>
        public void ShowRodeoDownload()
        {
            if (IsLoggedInAndOnline)
            {
                // Download and restore share one view model type; RestoreMode is the only
                // difference, false here and true in ShowRodeoRestore.
                var vm = Caliburn.Micro.IoC.Get<RodeoDownloadViewModel>();
                vm.RestoreMode = false;
                ChangeView(vm);
            }
            else
            {
                ShowMessage("User must be connected to the internet, and not a guest user, to download.");
            }
        }

        /// <summary>
        /// Shows restore screen
        /// </summary>
        public void ShowRodeoRestore()
        {
            if (IsLoggedInAndOnline)
            {
                var vm = Caliburn.Micro.IoC.Get<RodeoDownloadViewModel>();
                vm.RestoreMode = true;
                ChangeView(vm);
            }
            else
            {
                ShowMessage("User must be connected to the internet, and not a guest user, to restore.");
            }
        }

        /// <summary>
        /// Shows judges sheet screen
        /// </summary>
        public void ShowJudgesSheet()
        {
            ChangeView<JudgesSheetViewModel>();
        }

        /// <summary>
        /// Shows rodeo event flow
        /// </summary>
        public void ShowEventFlow()
        {
            ChangeView<RodeoEventFlowViewModel>();
        }
        /// <summary>
        /// Shows rodeo event flow page
        /// </summary>
        public void ShowEventFlowRedesign()
        {
            ChangeView<EventFlowShellViewModel>();
        }

        /// <summary>
        /// Shows stock maintenance page
        /// </summary>
        public void ShowStockMaintenance()
        {
            var vm = Caliburn.Micro.IoC.Get<StockMaintenanceViewModel>();
            ChangeView(vm);
        }

        public void ShowContractorMaintenance()
        {
            var vm = Caliburn.Micro.IoC.Get<ContractorMaintenanceViewModel>();
            ChangeView(vm);
        }

        public void ShowDrawMaintenance()
        {
            ChangeView<DrawMaintenanceViewModel>();
        }

        public void ShowPointsMaintenance()
        {
            ChangeView<PointsMaintenanceViewModel>();
        }

        /// <summary>
        /// Shows help screen
        /// </summary>
        public void ShowHelpPage()
        {
            ShowMessage("Help", "Application Support\nExample Event Services\nPhone: 555-0100 (Wait for message to play fully and select option 2)\nEmail: support@helpdesk.example");
        }

        /// <summary>
        /// Shows about screen
        /// </summary>
        public void ShowAboutPage()
        {
            // Version and build date come from the running application and are shown in a message
            // box.
            var version = ApplicationBuildExtensions.ApplicationVersion();
            var date = ApplicationBuildExtensions.ApplicationCompileDate();
            ShowMessage("About", $"Version : {version}\nBuild : {date}");
        }

        /// <summary>
        /// Shows settings dialog
        /// </summary>
        public void ShowSettingsPage()
        {
            // The settings view model is wrapped as the dialog's content and shown modally, so the
            // current view is left in place instead of being replaced.
            var viewModel = Caliburn.Micro.IoC.Get<SettingsViewModel>();
            var dialogViewModel = Caliburn.Micro.IoC.Get<DialogViewModel>();
            dialogViewModel.Content = viewModel;
            dialogViewModel.Title = viewModel.Title;
            dialogViewModel.ShowOkButton = false;
            dialogViewModel.ShowCancelButton = false;
            dialogViewModel.CancelButtonText = "Done";

            // ShowDialog is modal in Caliburn.Micro, so this call returns only after the dialog
            // closes.
            WindowManager.ShowDialog(dialogViewModel);
        }

        public void EventConfiguration()
        {
            ChangeView<EventConfigurationViewModel>();
        }

        public void SectionConfiguration()
        {
            ChangeView<SectionConfigurationViewModel>();
        }

        public void FinancialConfiguration()
        {
            ChangeView<FinancialConfigurationViewModel>();
        }

        public void FeeConfiguration()
        {
            ChangeView<FeeConfigurationViewModel>();
        }

        public void TeamConfiguration()
        {
            ChangeView<TeamConfigurationViewModel>();
        }

        public void ShowErrors()
        {
            ChangeView<ErrorListViewModel>();
        }

        public void ShowContestantList()
        {
            // The contestant list is the home view, so this command just goes home.
            GoHome();
        }

        public void ShowReport(string reportName)
        {
            // The report name is passed through unchanged to the report view model, which is set
            // up before it is shown.
            var vm = Caliburn.Micro.IoC.Get<ReportViewModel>();
            vm.ReportName = reportName;
            ChangeView(vm);
        }

        /// <summary>
        /// Precondition: the event's OriginalSource must be a MenuItem whose CommandParameter is a
        /// string or null. Any other source makes the cast throw.
        /// </summary>
        public void ShowNestedReport(RoutedEventArgs args)
        {
            var reportFile = (string)((MenuItem) args.OriginalSource).CommandParameter;
            if (!string.IsNullOrEmpty(reportFile))
            {
                // The program report opens its settings screen first instead of rendering straight
                // away; every other file goes to ShowReport.
                if(reportFile == "ProgramReport.rdlc")
                {
                    ChangeView<ProgramReportSettingsViewModel>();
                }
                else
                {
                    ShowReport(reportFile);
                }
            }
            else
            {
                // An empty parameter marks the synthetic email entry added in Reports, matched
                // here by its header text.
                var header = (string)((MenuItem)args.OriginalSource).Header;
                if (header == "Email Report Settings")
                {
                    ChangeView<EmailReportSettingsViewModel>();
                }
                else
                {
                    // Any other item without a file is only logged, and no navigation happens.
                    LoggerService.Instance.Error($"Could not navigate to report option for {header}", null);
                }
            }
        }

        /// <summary>
        /// Handles an event whether to warn the user if the application is about to navigate away and lose data
        /// </summary>
        /// <param name="message">Event payload</param>
        public void Handle(WarnOnNavigationEvent message)
        {
            // The payload must be a WarnOnNavigationModel; otherwise the as-cast yields null and
            // the next line throws. The four values are copied into the inherited
            // navigation-warning properties.
            var model = message.Payload as WarnOnNavigationModel;
            WarnOnNavigation = model.WarnOnNavigation;
            WarnOnNavigationTitle = model.Title;
            WarnOnNavigationMessage = model.Message;
            BlockNavigation = model.BlockNavigation;
        }
        
    }
}
