/*
 * Drives a report screen that hosts a WinForms report viewer inside WPF, lets the user pick a
 * report and fill its parameters, and renders an embedded RDLC definition with data fetched per
 * data source. Setting ReportName looks the report up through the report service. LoadReport then
 * builds the sorted Parameters list, applies defaults and choice lists, and calls Run once an
 * event is selected or none is needed. Run chooses a layout variant, writes the final parameter
 * values and refreshes the viewer. Competition-change messages from the event aggregator trigger
 * LoadReport again, and Print, Email and Export all render the report currently loaded in the
 * viewer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Reporting;
using ReportViewer = Microsoft.Reporting.WinForms.ReportViewer;
using ZoomMode = Microsoft.Reporting.WinForms.ZoomMode;

namespace Jalranor.SecretarySystem.Client.ViewModels {

    /// <summary>
    /// Report, Parameters and the check-box handlers share the same ReportParameter objects,
    /// because Parameters is a new list over Report.Parameters. A value set through Parameters in
    /// LoadReport is therefore what Run later reads from Report.Parameters.
    /// </summary>
    public class ReportViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent> {

        /// <summary>
        /// Prefix of the manifest resource names for embedded report definitions; the report file
        /// name is appended, so "GoRoundReport.rdlc" becomes
        /// "Jalranor.SecretarySystem.Client.Reports.GoRoundReport.rdlc".
        /// </summary>
        private const string ReportLocation = "Jalranor.SecretarySystem.Client.Reports.";

        /// <summary>
        /// Builds the viewer once per view model and keeps it for the screen's lifetime. LoadReport
        /// and Run only swap its embedded resource and data sources.
        /// </summary>
        public ReportViewModel(IWindowManager windowManager, IReportService reportService, IRodeoService rodeoService, INotificationApiClient notificationClient, IApplicationSettingService applicationSettingService, IUserSettingService userSettingService) {
            WindowManager = windowManager;
            ReportService = reportService;
            NotificationClient = notificationClient;
            ApplicationSettingService = applicationSettingService;
            UserSettingService = userSettingService;
            RodeoService = rodeoService;
            // Local processing means the RDLC is rendered in-process from data sources added in
            // Run, not fetched from a report server. The viewer's own export button is hidden;
            // exporting goes through Export and ExportFile instead.
            ReportViewer = new ReportViewer {
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                ProcessingMode = Microsoft.Reporting.WinForms.ProcessingMode.Local,
                ShowExportButton = false,
                ZoomMode = ZoomMode.PageWidth,
                ZoomPercent = 100
            };
            ReportViewer.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            // After each render the handler puts zoom back to page width and re-raises the report
            // name bindings.
            ReportViewer.RenderingComplete += ReportViewer_RenderingComplete;
            ResizeReportViewerToolbar(ReportViewer);

            // The WinForms control cannot sit in the WPF visual tree directly, so the view binds
            // to this host, which wraps the viewer as its child.
            Viewer = new System.Windows.Forms.Integration.WindowsFormsHost {
                Child = ReportViewer
            };
            // Assigning through the property, not the field, runs its setter so the selector's own
            // section starts hidden.
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();

            // Without this subscription Handle would never receive EventCompetitionChangedEvent,
            // and changing the event would not reload the report.
            EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Searches the viewer's child controls recursively by the name "toolStrip1". Indexing the
        /// result with [0] throws if no such control exists, so this depends on the viewer's
        /// internal layout. The strip gets a height of at least 48 pixels, 32-pixel icons, a
        /// 16-point font and 5 pixels of padding per item.
        /// </summary>
        private static void ResizeReportViewerToolbar(ReportViewer reportViewer) {
            var toolStrip = (System.Windows.Forms.ToolStrip)reportViewer.Controls.Find("toolStrip1", true)[0];
            toolStrip.MinimumSize = new System.Drawing.Size(0, 48);
            toolStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            toolStrip.Font = new System.Drawing.Font(toolStrip.Font.FontFamily, 16.0f);

            foreach (System.Windows.Forms.ToolStripItem item in toolStrip.Items) {
                item.Padding = new System.Windows.Forms.Padding(5);
            }

            // Hides the bottom line in toolbar
            toolStrip.Parent.Height = 0;
        }

        /// <summary>
        /// Services injected through the constructor; they are read-only after construction.
        /// </summary>
        private IReportService ReportService { get; }

        private INotificationApiClient NotificationClient { get; }

        private IApplicationSettingService ApplicationSettingService { get; }

        private IUserSettingService UserSettingService { get; }

        private IRodeoService RodeoService { get; }

        private IWindowManager WindowManager {
            get; set;
        }

        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        /// <summary>
        /// Every assignment hides the selector's section again, so a replacement selector also
        /// starts collapsed.
        /// </summary>
        public EventCompetitionSelectionViewModel EventCompetitionSelection {
            get => _eventCompetitionSelection;
            set {
                _eventCompetitionSelection = value;
                if(_eventCompetitionSelection != null) {
                    _eventCompetitionSelection.ShowSection = false;
                }

                NotifyOfPropertyChange(nameof(EventCompetitionSelection));
            }
        }

        private string _reportName;
        /// <summary>
        /// The setter writes _report directly instead of going through the Report setter. It also
        /// raises ContestantListReportSelected, whose value depends on the name. If the service
        /// finds no report, Report becomes whatever it returns and LoadReport takes its no-report
        /// branch when that is null.
        /// </summary>
        public string ReportName {
            get => _reportName;
            set {
                _reportName = value;
                _report = ReportService.GetReportByName(_reportName);
                NotifyOfPropertyChange(nameof(ReportName));
                NotifyOfPropertyChange(() => Report);
                NotifyOfPropertyChange(nameof(ContestantListReportSelected));
            }
        }

        private Report _report;
        /// <summary>
        /// The setter copies the report's Name into _reportName without raising notifications and
        /// dereferences value, so null throws. Run later changes Report.Name itself for layout
        /// variants, but ReportName keeps the name it was set with.
        /// </summary>
        public Report Report {
            get => _report;
            set {
                _report = value;
                _reportName = _report.Name;
            }
        }

        private bool _reportSelected;
        /// <summary>
        /// LoadReport sets this true when a report is loaded and false when none is.
        /// </summary>
        public bool ReportSelected {
            get => _reportSelected;
            set {
                _reportSelected = value;
                NotifyOfPropertyChange(nameof(ReportSelected));
            }
        }

        /// <summary>
        /// Compared against ReportName with an exact, case-sensitive match. Only the contestant
        /// list report shows its extra controls.
        /// </summary>
        public Visibility ContestantListReportSelected {
            get {
                if(ReportName == "ContestantListReport.rdlc") {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private bool _showEventCompetitionSelection;

        /// <summary>
        /// The getter combines the stored flag with EventVisibility, so either one being false
        /// hides the selector. The setter also collapses the selector's section.
        /// </summary>
        public bool ShowEventCompetitionSelection {
            get => _showEventCompetitionSelection & EventVisibility;
            set {
                _showEventCompetitionSelection = value;
                if(_eventCompetitionSelection != null) {
                    _eventCompetitionSelection.ShowSection = false;
                }

                NotifyOfPropertyChange(nameof(ShowEventCompetitionSelection));
            }
        }

        private bool _enableComboBox { get; set; }

        public bool EnableComboBox {
            get => _enableComboBox;
            set {
                _enableComboBox = value;
                NotifyOfPropertyChange(nameof(EnableComboBox));
            }
        }

        private IList<Report> _reports;
        /// <summary>
        /// Loaded lazily on first read from ActiveRodeo.RodeoTypeId.Value, so reading it without an
        /// active rodeo with a type id throws. The list stays cached until the setter replaces it.
        /// </summary>
        public IList<Report> Reports {
            get {
                if(_reports == null) {
                    _reports = ReportService.GetReports((int)ActiveRodeo.RodeoTypeId.Value, false);
                }
                return _reports;
            }
            set {
                _reports = value;
                NotifyOfPropertyChange(nameof(Reports));
            }
        }

        private ObservableCollection<ReportParameter> _parameters;
        /// <summary>
        /// Sorted by parameter Name. LoadReport and CheckUncheck rebuild it from Report.Parameters,
        /// and the rebuilt list holds the same parameter objects.
        /// </summary>
        public ObservableCollection<ReportParameter> Parameters {
            get => _parameters;
            set {
                _parameters = value;
                NotifyOfPropertyChange(nameof(Parameters));
            }
        }

        private string _subTitle;
        public string SubTitle {
            get => _subTitle;
            set {
                _subTitle = value;
                NotifyOfPropertyChange(nameof(SubTitle));
            }
        }

        private ReportViewer _reportViewer;
        public ReportViewer ReportViewer {
            get => _reportViewer;
            set {
                _reportViewer = value;
                NotifyOfPropertyChange(nameof(ReportViewer));
            }
        }

        private System.Windows.Forms.Integration.WindowsFormsHost _viewer;
        public System.Windows.Forms.Integration.WindowsFormsHost Viewer {
            get => _viewer;
            set {
                _viewer = value;
                NotifyOfPropertyChange(nameof(Viewer));
            }
        }

        private bool _visibility = true;
        /// <summary>
        /// Raises ShowEventCompetitionSelection as well, because that getter reads this flag.
        /// </summary>
        public bool EventVisibility {
            get => _visibility;
            set {
                _visibility = value;
                NotifyOfPropertyChange(nameof(EventVisibility));
                NotifyOfPropertyChange(() => ShowEventCompetitionSelection);
            }
        }

        private int _standingsType { get; set; }

        /// <summary>
        /// Holds 0, 1 or 2 as set by EntireCheck, PlacesCheck and LinesCheck. Run passes it as text
        /// in the StandingsReport parameter's SelectedChoices.
        /// </summary>
        public int StandingsType {
            get => _standingsType;
            set {
                _standingsType = value;
                NotifyOfPropertyChange(nameof(StandingsType));
                NotifyOfPropertyChange(() => StandingsType);
            }
        }

        private bool _entireCheck;

        /// <summary>
        /// Setting the current value is ignored. Only a change to true writes StandingsType 0;
        /// clearing the flag leaves StandingsType as it was. Setting this does not clear the other
        /// two flags.
        /// </summary>
        public bool EntireCheck {
            get => _entireCheck;
            set {
                if(value.Equals(_entireCheck))
                    return;

                _entireCheck = value;
                if(_entireCheck) {
                    StandingsType = 0;
                }
                NotifyOfPropertyChange(() => EntireCheck);
            }
        }

        private bool _placesCheck;

        /// <summary>
        /// Same pattern as EntireCheck, with StandingsType 1 when this flag turns true.
        /// </summary>
        public bool PlacesCheck {
            get => _placesCheck;
            set {
                if(value.Equals(_placesCheck))
                    return;

                _placesCheck = value;
                if(_placesCheck) {
                    StandingsType = 1;
                }
                NotifyOfPropertyChange(() => PlacesCheck);
            }
        }

        private bool _linesCheck;

        /// <summary>
        /// Same pattern as EntireCheck, with StandingsType 2 when this flag turns true.
        /// </summary>
        public bool LinesCheck {
            get => _linesCheck;
            set {
                if(value.Equals(_linesCheck))
                    return;

                _linesCheck = value;
                if(_linesCheck) {
                    StandingsType = 2;
                }
                NotifyOfPropertyChange(() => LinesCheck);
            }
        }

        /// <summary>
        /// CheckForCheckAll and CheckForAnyUnchecked both pass the clicked check box to
        /// CheckUncheck, which does the reconciling.
        /// </summary>
        public void CheckForCheckAll(object source) {
            var itemSource = source as CheckBox;
            CheckUncheck(itemSource);
        }

        /// <summary>
        /// For each check-box parameter, looks for the choice object that is the clicked box's
        /// DataContext, compared by reference. On a match it keeps the "All" entry consistent with
        /// the others. It then rebuilds Parameters from Report.Parameters so the view rebinds. The
        /// trailing break ends the inner loop, so its body runs at most once per match.
        /// </summary>
        private void CheckUncheck(CheckBox itemSource) {
            Parameters.Where(x => x.ParameterType == ReportParameterType.CheckBox).ToList()
                .ForEach(r => {
                    foreach(object vm in r.Choices) {
                        if(vm == itemSource.DataContext) {
                            foreach(object value in r.Choices) {
                                // The list's element type follows ChoiceValues: EventSelections
                                // lists hold EventSelectionIds, Competitions lists hold int, and
                                // the two sort orders hold string. Each list needs an entry keyed
                                // "All", because First() throws when there is none.
                                switch(r.ChoiceValues) {
                                    case "EventSelections": {
                                        var values = r.Choices as List<ParameterValue<EventSelectionIds>>;
                                        // "All" is cleared while any other choice is unselected
                                        // and marked selected once all others are selected;
                                        // this runs before the clicked box is handled, so clicking
                                        // "All" itself then sets or clears every choice, "All"
                                        // included.
                                        if (values.Where(x => x.Key != "All").Any(y => !y.Selected)) {
                                            values.Where(x => x.Key == "All").First().Selected = false;
                                        }
                                        else {
                                            values.Where(x => x.Key == "All").First().Selected = true;
                                        }

                                        if (itemSource.Content.ToString() == "All") {
                                            if (itemSource.IsChecked == true) {
                                                values.ForEach(x => x.Selected = true);
                                            }
                                            else {
                                                values.ForEach(x => x.Selected = false);
                                            }
                                        }
                                        break;
                                    }
                                    case "Competitions": {
                                        var values = r.Choices as List<ParameterValue<int>>;
                                        // Example: choices All, 5 and 9 with 5 already selected.
                                        // Checking 9 leaves no other choice unselected, so All
                                        // becomes selected. Unchecking 5 afterwards clears All
                                        // again.
                                        if (values.Where(x => x.Key != "All").Any(y => !y.Selected)) {
                                            values.Where(x => x.Key == "All").First().Selected = false;
                                        }
                                        else {
                                            values.Where(x => x.Key == "All").First().Selected = true;
                                        }

                                        if (itemSource.Content.ToString() == "All") {
                                            if (itemSource.IsChecked == true) {
                                                values.ForEach(x => x.Selected = true);
                                            }
                                            else {
                                                values.ForEach(x => x.Selected = false);
                                            }
                                        }
                                        break;
                                    }
                                    case "StockSortOrder":
                                    case "StandingsSortOrder":
                                    {
                                        var values = r.Choices as List<ParameterValue<string>>;
                                        if(values.Where(x => x.Key != "All").Any(y => !y.Selected)) {
                                            values.Where(x => x.Key == "All").First().Selected = true;
                                        }
                                        else {
                                            values.Where(x => x.Key == "All").First().Selected = false;
                                        }
                                        break;
                                    }
                                }
                                // Recreating the collection raises Parameters' change
                                // notification, so the view re-reads every choice's Selected
                                // state, including the "All" entry changed above.
                                Parameters = new ObservableCollection<ReportParameter>(Report.Parameters.OrderBy(x => x.Name).ToList());
                                break;
                            }
                        }
                    }
                });
        }

        public void CheckForAnyUnchecked(object source) {
            var itemSource = source as CheckBox;
            CheckUncheck(itemSource);
        }

        /// <summary>
        /// Entry points the view calls directly; each one only forwards its argument to the
        /// matching property.
        /// </summary>
        public void SetStandingsOptions(int listType) {
            StandingsType = listType;
        }

        public void SetEventVisibilityTo(bool visibility) {
            EventVisibility = visibility;
        }

        /// <summary>
        /// Resets the viewer and either prepares the chosen report or restores the empty "Reports"
        /// state. For a report it applies parameter defaults, loads choice lists, sets tab order
        /// and focus, and configures standings controls. Run is called only when the report needs
        /// no event or an event is already selected. Afterwards the embedded resource is set again
        /// and each data source is initialised with ActiveRodeoID.Value, which throws if no rodeo
        /// is active.
        /// </summary>
        public async Task LoadReport() {
            // Becomes true when the report has a hidden @EventSelectionId parameter. It then both
            // shows the event/competition selector and makes Run wait until an event is selected.
            var prefixesEventCircuitCodesValue = false;
            if (ReportViewer != null) {
                ReportViewer.Clear();
            }

            if (Report != null) {
                ReportSelected = true;
                Title = Report.Name;
                SubTitle = Report.Title;
                Parameters = new ObservableCollection<ReportParameter>(Report.Parameters.OrderBy(x => x.Name).ToList());
                if (Parameters != null) {
                    // Starts from the active event selection, or 0 when there is none. A hidden
                    // @CheckFromUserSetting parameter replaces it with its DefaultValue parsed by
                    // Enum.Parse. Because Parameters is sorted by name, choice lists of parameters
                    // sorted before that one are loaded with the earlier value.
                    EventSelectionIds eventSelectionIds = (ActiveEventSelection != null ? ActiveEventSelection.EventSelection.EventSelectionID : 0);
                    // Visible parameters get consecutive tab indexes starting at 2; with three
                    // visible parameters they get 2, 3 and 4. Hidden ones are skipped.
                    var TabIndex = 2;
                    // Both flags are reset on every load, so they stay set only while the report
                    // has a hidden @HideCompetition or @HideGo parameter.
                    EventCompetitionSelection.HideCompetitions = false;
                    EventCompetitionSelection.HideGos = false;
                    foreach (ReportParameter parameter in Parameters) {
                        // A null DefaultValue yields null and keeps the existing Value. Any other
                        // text either maps to a keyword value or replaces Value with the text
                        // itself.
                        parameter.Value = GetDefaultValue(parameter.DefaultValue) ?? parameter.Value;
                        if (parameter.Name == "@CheckFromUserSetting" && parameter.ParameterType == ReportParameterType.Hidden) {
                            eventSelectionIds = (EventSelectionIds)Enum.Parse(typeof(EventSelectionIds), parameter.DefaultValue);
                        }
                        if (parameter.ChoiceValues != null) {
                            // Without an active rodeo the lookup is made with id 0.
                            parameter.Choices = ReportService.GetParameterData(ActiveRodeoID ?? 0, parameter.ChoiceValues, eventSelectionIds);
                            // The switch repeats its action for each choice, which changes nothing
                            // after the first pass. When the loaded "All" entry is already
                            // selected, every choice is marked selected so the boxes agree with
                            // it.
                            foreach (object value in parameter.Choices) {
                                switch (parameter.ChoiceValues) {
                                    case "EventSelections": {
                                        var values = parameter.Choices as List<ParameterValue<EventSelectionIds>>;
                                        if (values.Where(x => x.Key == "All").Any(y => y.Selected)) {
                                            values.ForEach(x => x.Selected = true);
                                        }
                                        break;
                                    }
                                    case "Competitions": {
                                        var values = parameter.Choices as List<ParameterValue<int>>;
                                        if (values.Where(x => x.Key == "All").Any(y => y.Selected)) {
                                            values.ForEach(x => x.Selected = true);
                                        }
                                        break;
                                    }
                                    case "StockSortOrder":
                                    case "StandingsSortOrder":
                                    {
                                        var values = parameter.Choices as List<ParameterValue<string>>;
                                        if(values.Where(x => x.Key == "All").Any(y => y.Selected)) {
                                            values.ForEach(x => x.Selected = true);
                                        }
                                        break;
                                    }
                                    default: {
                                        break;
                                    }
                                }
                            }
                        }
                        if (parameter.Name == "@EventSelectionId" && parameter.ParameterType == ReportParameterType.Hidden) {
                            prefixesEventCircuitCodesValue = true;
                        }

                        if (parameter.Name == "@HideCompetition" && parameter.ParameterType == ReportParameterType.Hidden) {
                            EventCompetitionSelection.HideCompetitions = true;
                        }

                        if (parameter.Name == "@HideGo" && parameter.ParameterType == ReportParameterType.Hidden) {
                            EventCompetitionSelection.HideGos = true;
                        }

                        if (parameter.ParameterType != ReportParameterType.Hidden) {
                            parameter.TabIndex = TabIndex++;
                            parameter.IsTabStop = true;
                        }

                    }
                    // Focus goes to the view element named from the first visible parameter's type
                    // description followed by "Parameter". When SetFocus reports failure, the
                    // parameter container gets focus instead.
                    var firstComboBox = Parameters.FirstOrDefault(x => x.ParameterType != ReportParameterType.Hidden);
                    if (firstComboBox != null && !FocusManager.SetFocus(this, $"{firstComboBox.ParameterType.GetDescription()}Parameter")) {
                        FocusManager.SetFocus(this, "ParameterContainer");
                    }
                }

                // For standings reports EntireCheck is set to pick the whole-list option. If it is
                // already true the setter returns early, and StandingsType keeps its current
                // value.
                if(Parameters.Any(x => x.Name == "@StandingsReport")) {
                    EntireCheck = true;
                    EnableComboBox = false;
                }
                else {
                    EnableComboBox = true;
                }
            }
            else {
                ReportSelected = false;
                Title = "Reports";
                SubTitle = "Reports";
                Parameters = null;
            }

            // Raised explicitly because ReportName's backing field and the parameter objects may
            // have changed without going through their setters.
            NotifyOfPropertyChange(() => ReportName);
            NotifyOfPropertyChange(() => Report);
            NotifyOfPropertyChange(() => Parameters);

            ShowEventCompetitionSelection = prefixesEventCircuitCodesValue;

            // When a selected event is required but missing, rendering waits until Handle calls
            // LoadReport again after the user picks an event.
            if (EventCompetitionSelection?.SelectedRodeoEvent != null || !prefixesEventCircuitCodesValue) {
                await Run();
            }
            // Done after Run, which may have switched Report.Name to a layout variant.
            // Initialisation then reads the data source names from the definition that will
            // actually render.
            if (Report != null) {
                ReportViewer.LocalReport.ReportEmbeddedResource = $"{ReportLocation}{Report.Name}";
                var sources = ReportViewer.LocalReport.GetDataSourceNames();
                foreach (var source in sources) {
                    await ReportService.InitializeReportData(Report, source, ActiveRodeoID.Value);
                }
            }
        }

        private object GetDefaultValue(string value) {
            if (value == null) {
                return null;
            }

            switch ((value).ToLower()) {
                case "today": {
                        return DateTime.Today;
                    }

                case "startdate": {
                        DateTime? startDate;
                        // For the paid fees report the start date is the earliest competition
                        // start across all events, moved back seven days. If the rodeo starts on
                        // day 10 and the earliest competition on day 8, the result is day 1.
                        if (Report.Name == "PaidFeesReport.rdlc") {
                            DateTime? minEventComp = ActiveRodeo?.StartDate ?? null; //Get the min of all event's startdates 
                            var currentComEvent = EventCompetitionSelection.SelectedRodeoEvent;
                            foreach (var eventCompetitionSelectionModel in EventCompetitionSelection.EventCollection) {
                                // Switching SelectedRodeoEvent and calling LoadCompetitions
                                // changes the shared selector's state. That is why the current
                                // event is saved first and restored after the loop.
                                EventCompetitionSelection.SelectedRodeoEvent = eventCompetitionSelectionModel;
                                EventCompetitionSelection.LoadCompetitions();
                                foreach (var cEvent in EventCompetitionSelection.AllCompetitionEventsCollection) {
                                    // The minimum only moves when it already has a value. Without
                                    // a rodeo start date it stays null, and the .Value call below
                                    // throws InvalidOperationException.
                                    if (cEvent.Competition.StartDate != null && (minEventComp != null && cEvent.Competition.StartDate < minEventComp)) {
                                        minEventComp = cEvent.Competition.StartDate;
                                    }
                                }
                            }
                            EventCompetitionSelection.SelectedRodeoEvent = currentComEvent;
                            EventCompetitionSelection.LoadCompetitions();// default back to current event

                            return minEventComp.Value.Subtract(new TimeSpan(7, 0, 0, 0));
                        }
                        // All other reports get the active rodeo's start date, or null when there
                        // is no active rodeo.
                        startDate = ActiveRodeo?.StartDate ?? null;
                        return startDate;

                    }

                case "enddate": {
                        DateTime? endDate = ActiveRodeo?.EndDate ?? null;
                        return endDate;
                    }
                case "true": {
                        return true;
                    }
                case "false": {
                        return false;
                    }
                default: {
                        return value;
                    }
            }
        }

        public void CheckBackend() {
            if(Report.Parameters.Any(x => x.Name == "@StandingsReport")) {
                var par = Report.Parameters.FirstOrDefault(p => p.Name == "@ShowAggregate");
                if((bool)par.Value == true) {
                    EnableComboBox = true;
                }
                else {
                    EnableComboBox = false;
                }
            }
        }

        /// <summary>
        /// Does nothing without a viewer or report. It first chooses a layout variant by report
        /// title, then writes every parameter's final value and loads data for each data source.
        /// The rendering call is last. Failures while loading data are logged and rethrown as
        /// InvalidOperationException naming the report, with the original as inner exception.
        /// </summary>
        public async Task Run() {
            if (ReportViewer == null || Report == null) {
                return;
            }

            // Titles are matched exactly. The new Report.Name stays on the shared Report object,
            // so later runs, LoadReport and exports all use the variant.
            if(Report.Title == "Performance Placement Report") {
                if(EventCompetitionSelection != null && EventCompetitionSelection.AllSelectedCompetitionEvents != null) {
                    // These six event ids switch to the horizontal layout; every other id,
                    // including Unknown, uses the vertical one.
                    var l = new List<EventIds> { EventIds.GB, EventIds.SB, EventIds.BR, EventIds.TD, EventIds.TRHL, EventIds.TRHD };
                    // Only the first selected competition event picks the layout; an empty
                    // selection reads as Unknown and falls back to the vertical layout.
                    EventIds name = EventCompetitionSelection.AllSelectedCompetitionEvents.FirstOrDefault()?.EventId ?? EventIds.Unknown;
                    if(l.Contains(name)) {
                        Report.Name = "HorizontalPlacementReport.rdlc";
                    }
                    else {
                        Report.Name = "VerticalPlacementReport.rdlc";
                    }
                }
                else {
                    Report.Name = "VerticalPlacementReport.rdlc";
                }
            }
            else if (Report.Title == "Points Entry Report") {
                if (EventCompetitionSelection != null && EventCompetitionSelection.AllSelectedCompetitionEvents != null) {
                    // Only these three event ids select the roughstock variant; everything else
                    // uses the standard points entry layout.
                    var l = new List<EventIds> { EventIds.GB, EventIds.SB, EventIds.BR};
                    EventIds name = EventCompetitionSelection.AllSelectedCompetitionEvents.FirstOrDefault()?.EventId ?? EventIds.Unknown;
                    if (l.Contains(name)) {
                        Report.Name = "RoughstockPointsEntryReport.rdlc";
                    }
                    else {
                        Report.Name = "PointsEntryReport.rdlc";
                    }
                }
                else {
                    Report.Name = "PointsEntryReport.rdlc";
                }
            }
            else if(Report.Title == "NFR Go-Round Report") {
                if(EventCompetitionSelection != null && EventCompetitionSelection.AllSelectedCompetitionEvents != null) {
                    // These three event ids switch to the team roping layout; any other id keeps
                    // the standard go-round layout.
                    var l = new List<EventIds> { EventIds.TD, EventIds.TRHL, EventIds.TRHD };
                    EventIds name = EventCompetitionSelection.AllSelectedCompetitionEvents.FirstOrDefault()?.EventId ?? EventIds.Unknown;
                    if(l.Contains(name)) {
                        Report.Name = "NfrGoRoundReportTeamRoping.rdlc";
                    }
                    else {
                        Report.Name = "NfrGoRoundReport.rdlc";
                    }
                }
                else {
                    Report.Name = "NfrGoRoundReport.rdlc";
                }
            }
            else if(Report.Title == "NFR Printer Report") {
                if(EventCompetitionSelection != null && EventCompetitionSelection.AllSelectedCompetitionEvents != null) {
                    // Team roping ids share the team roping go-round layout here too; others get
                    // the printer layout.
                    var l = new List<EventIds> { EventIds.TD, EventIds.TRHL, EventIds.TRHD };
                    EventIds name = EventCompetitionSelection.AllSelectedCompetitionEvents.FirstOrDefault()?.EventId ?? EventIds.Unknown;
                    if(l.Contains(name)) {
                        Report.Name = "NfrGoRoundReportTeamRoping.rdlc";
                    }
                    else {
                        Report.Name = "NfrPrinterReport.rdlc";
                    }
                }
                else {
                    Report.Name = "NfrPrinterReport.rdlc";
                }
            }

            if (Report.Parameters != null) {
                // Before a go-round report the rodeo service is asked about the selected
                // competition events. Any text it returns is shown as a message, and the report
                // still runs.
                if (Report.Name == "GoRoundReport.rdlc" && EventCompetitionSelection?.AllSelectedCompetitionEvents != null) {
                    List<int> compEventIds = EventCompetitionSelection?.AllSelectedCompetitionEvents.Select(c => c.CompetitionEventId).ToList();
                    var warningMessage = RodeoService.GetRodeoCompleteText(ActiveRodeoID.Value, compEventIds);
                    if (!string.IsNullOrEmpty(warningMessage)) {
                        ShowMessage(warningMessage);
                    }
                }

                // Hidden parameters are filled from the current rodeo and selector state. The
                // null-conditional chains store null when nothing is selected.
                foreach (ReportParameter parameter in Report.Parameters) {
                    if (parameter.ParameterType == ReportParameterType.Hidden) {
                        if (parameter.Name == "@RodeoId") {
                            parameter.Value = ActiveRodeoID;
                        }
                        else if (parameter.Name == "@EventSelectionId") {
                            parameter.Value = EventCompetitionSelection?.SelectedRodeoEvent?.EventSelection?.EventSelectionID;
                        }
                        else if (parameter.Name == "@GoNumber") {
                            parameter.Value = EventCompetitionSelection?.SelectedGo;
                        }
                        else if (parameter.Name == "@CompetitionId") {
                            parameter.Value = EventCompetitionSelection?.SelectedCompetition?.CompetitionId;
                        }
                    }
                    else if (parameter.ParameterType == ReportParameterType.Radio) {
                        // Choices have different element types, so Selected and Value are read
                        // through reflection. If more than one choice is selected, the last one
                        // wins.
                        foreach (var choice in (IEnumerable)parameter.Choices) {
                            var selected = (bool)choice.GetType().GetProperty("Selected").GetValue(choice);
                            if (selected) {
                                parameter.Value = choice.GetType().GetProperty("Value").GetValue(choice);
                            }
                        }
                    }
                    else if (parameter.ParameterType == ReportParameterType.CheckBox) {
                        // Collects the values of the selected choices into an array. A selected
                        // "All" entry sets hasAll and is skipped, and every choice after it is
                        // added whether selected or not. Example: All selected, 3 unselected, 7
                        // selected gives [3, 7]. Choices listed before "All" are added only when
                        // selected.
                        IEnumerable choices = parameter.Choices;
                        var values = new ArrayList();
                        var hasAll = false;
                        foreach (var choice in choices) {
                            var elementType = (Type)choice.GetType().GetProperty("ElementType").GetValue(choice);
                            var selected = (bool)choice.GetType().GetProperty("Selected").GetValue(choice);
                            var val = choice.GetType().GetProperty("Value").GetValue(choice);
                            if (selected) {
                                // A value counts as the "All" marker only if it is null, text that
                                // parses as integer 0, or an enum whose numeric value is 0. Only
                                // then is its key checked.
                                if (val == null || (int.TryParse(val.ToString(), out var i) && i == 0) || (elementType.IsEnum && (int)val == 0)) {
                                    if (choice.GetType().GetProperty("Key").GetValue(choice).ToString() == "All") {
                                        hasAll = true;
                                        continue;
                                    }
                                }
                            }
                            if (hasAll || selected) {
                                values.Add(Cast(val, elementType));
                            }
                        }
                        // The parameter receives an object array; each element has already been
                        // converted to the choice's ElementType by Cast.
                        parameter.Value = values.ToArray();
                    }
                    else if (parameter.ParameterType == ReportParameterType.StandingsReport) {
                        // Passes the standings option as text, "0", "1" or "2".
                        parameter.SelectedChoices = StandingsType.ToString();
                    }
                }

                // Matched on ReportName, not Report.Name. The contestant filter's selections are
                // appended as extra parameters. When Report.Parameters holds more than Parameters,
                // entries from an earlier run are present, so the list is cut back to its first
                // entry before appending. With one original parameter the count goes from 10 to 1
                // and back to 10.
                if (ReportName == "ContestantListReport.rdlc") {
                    var filterContestants = IoC.Get<ContestantFilterViewModel>();
                    await filterContestants.LoadData();
                    filterContestants.FillDictionaries();
                    
                    if (Report.Parameters.Count > Parameters.Count) {
                        var first = Report.Parameters[0];
                        Report.Parameters.Clear();  //Clear parameters, otherwise we'll get double values
                        Report.Parameters.Add(first);
                    }
                
                    Report.Parameters.Add(new ReportParameter { Name = "@SelectedPrefixes", Value = filterContestants.dictPrefixes });
                    Report.Parameters.Add(new ReportParameter { Name = "@SelectedEvents", Value = filterContestants.dictEvents });
                    Report.Parameters.Add(new ReportParameter { Name = "@SelectedCircuits", Value = filterContestants.dictCircuits });
                    Report.Parameters.Add(new ReportParameter { Name = "@SelectedOptions", Value = filterContestants.dictOptions });
                    
                    Report.Parameters.Add(new ReportParameter { Name = "@CardLowerLimit", Value = filterContestants.CardLowerLimit });
                    Report.Parameters.Add(new ReportParameter { Name = "@CardUpperLimit", Value = filterContestants.CardUpperLimit });
                    Report.Parameters.Add(new ReportParameter { Name = "@ContestantLowerLimit", Value = filterContestants.ContestantLowerLimit });
                    Report.Parameters.Add(new ReportParameter { Name = "@ContestantUpperLimit", Value = filterContestants.ContestantUpperLimit });
                    Report.Parameters.Add(new ReportParameter { Name = "@SortString", Value = filterContestants.SortString });
                }
                // The drawout report loads the filter view model the same way. Its
                // @SelectedOptions is a fixed dictionary of option labels and flags, not the
                // filter's choices.
                if (ReportName == "MultiEventDrawoutReport.rdlc") {
                    var filterContestants = IoC.Get<ContestantFilterViewModel>();
                    await filterContestants.LoadData();
                    filterContestants.FillDictionaries();
                    
                    if (Report.Parameters.Count > Parameters.Count) {
                        var first = Report.Parameters[0];
                        Report.Parameters.Clear();  //Clear parameters, otherwise we'll get double values
                        Report.Parameters.Add(first);
                    }
                
                    Report.Parameters.Add(new ReportParameter {
                        Name = "@SelectedOptions",
                        Value = new Dictionary<string, bool> {
                            { "Print Detailed Turnout Information", true },
                            { "Include Circuit Codes", false },
                            { "Include Contestants with Turnouts", true },
                            { "Include Contestants with NO Turnouts", false },
                            { "Only Contestants with More than One Event", true },
                            { "Only Contestants with Procom Fee", true },
                            { "Only Contestants with Refunding Turnout", true }
                        }
                    });
                }
            }

            // Existing data sources are cleared before re-adding, because the collection would
            // otherwise hold sources from the previous run. Each source is fetched by the name the
            // definition declares. RefreshReport starts the render that ends in RenderingComplete.
            ReportViewer.LocalReport.ReportEmbeddedResource = $"{ReportLocation}{Report.Name}";
            ReportViewer.LocalReport.DataSources.Clear();
            try {
                var sources = ReportViewer.LocalReport.GetDataSourceNames();
                foreach (var source in sources) {
                    var data = await ReportService.GetReportData(Report, source);
                    var rds = new Microsoft.Reporting.WinForms.ReportDataSource(source, data);
                    ReportViewer.LocalReport.DataSources.Add(rds);
                }
                ReportViewer.ResetPageSettings();
                ReportViewer.RefreshReport();
            }
            catch (Exception e) {
                Jalranor.Common.Logging.LoggerService.Instance.Error(e);
                throw new InvalidOperationException($"Unable to run report ({ReportName})", e);
            }
        }

        /// <summary>
        /// Raised after every render. Resetting zoom keeps the page-width view. Re-raising the name
        /// notifications lets bindings pick up layout-variant names set in Run.
        /// </summary>
        private void ReportViewer_RenderingComplete(object sender, Microsoft.Reporting.WinForms.RenderingCompleteEventArgs e) {
            ReportViewer.ZoomMode = ZoomMode.PageWidth;
            ReportViewer.ZoomPercent = 100;
            NotifyOfPropertyChange(() => ReportName);
            NotifyOfPropertyChange(() => Report);
        }

        /// <summary>
        /// Null passes through unchanged. Otherwise Convert.ChangeType converts the value, so text
        /// "7" with castTo int gives 7. Any exception from the conversion reaches the caller, which
        /// is Run's check-box handling.
        /// </summary>
        public static object Cast(object obj, Type castTo) {
            if(obj == null) {
                return null;
            }

            try {
                return Convert.ChangeType(obj, castTo);
            }
            catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Shows the contestant filter in a dialog with its OK and Cancel buttons hidden and the
        /// cancel text set to "Done". HasValue is true for either dialog result, so the report
        /// reruns whenever the filter's CloseState is "Run".
        /// </summary>
        public async Task Filter() {
            if (ReportViewer != null) {
                var content = IoC.Get<ContestantFilterViewModel>();
                var dialog = IoC.Get<DialogViewModel>();
                dialog.Content = content;
                dialog.Title = content.Title;
                dialog.ShowOkButton = false;
                dialog.ShowCancelButton = false;
                dialog.CancelButtonText = "Done";
                if (WindowManager.ShowDialog(dialog).HasValue) {
                    if (content.CloseState == "Run") {
                        await Run();
                    }
                }
            }
        }

        /// <summary>
        /// Print errors are shown to the user as a message instead of propagating.
        /// </summary>
        public void Print() {
            if (ReportViewer != null) {
                try {
                    ReportViewer.PrintDialog();
                }
                catch (Exception ex) {
                    ShowMessage("Error Printing", "There was an error trying to print. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Report and ActiveRodeo must be set before the dialog opens, since the subject and body
        /// read them. Only an OK result renders the viewer's current report as PDF. The SMTP
        /// settings are read through .Result, and every entered address becomes a recipient. The
        /// PDF is attached under the report title.
        /// </summary>
        public void Email() {
            var content = IoC.Get<EmailViewModel>();
            var dialog = IoC.Get<DialogViewModel>();
            dialog.Content = content;
            dialog.Title = "Email Report";
            dialog.OkButtonText = "Send";
            content.EmailSubject = Report.Title;
            content.EmailBody = "Attached is the " + Report.Title + " for the " + ActiveRodeo.Name + ".";
            var result = WindowManager.ShowDialog(dialog);
            if (result != null && result == true) {
                var file = ((Microsoft.Reporting.WinForms.Report)ReportViewer.LocalReport).Render("PDF");
                var message = new EmailMessageModel {
                    SmtpHost = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.EmailSMTPHost).Result,
                    Port = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.EmailPort).Result,
                    Username = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.EmailUsername).Result,
                    Password = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.EmailPassword).Result,
                    Recipients = content.EmailList.Select(e =>
                        new EmailRecipientModel {
                            EmailAddress = e
                        }).ToList(),
                    Subject = content.EmailSubject,
                    Message = content.EmailBody,
                    Attachments = new List<EmailAttachmentModel> {
                        new EmailAttachmentModel {
                            File = file,
                            FileName = Report.Title + ".pdf"
                        }
                    }
                };
                NotificationClient.PostSendEmailMessage(message);
            }
        }

        /// <summary>
        /// Renders the viewer's current report in the given format, PDF by default, with empty
        /// device settings.
        /// </summary>
        private byte[] ExportFileData(string format = "PDF") {
            return ((Microsoft.Reporting.WinForms.Report)ReportViewer.LocalReport).Render(format, "");
        }

        /// <summary>
        /// The selected button's text is the format name passed on, which ExportFile maps to a file
        /// filter. Export always goes through the save dialog.
        /// </summary>
        public async Task Export() {
            var content = IoC.Get<ExportSelectViewModel>();
            var dialog = IoC.Get<DialogViewModel>();
            dialog.MinHeight = 100;
            dialog.MinWidth = 100;
            dialog.Content = content;
            dialog.Title = "Select Export Type";
            dialog.OkButtonText = "Export";
            var winResult = WindowManager.ShowDialog(dialog);
            if (winResult != null && winResult == true) {
                await ExportFile(true, string.Empty, content.CurrentSelection.ButtonText);
            }
        }

        /// <summary>
        /// The format picks the save dialog's filter, and the dialog suggests Report.FileName. If
        /// the dialog is cancelled, filePath stays empty, so the FileStream constructor throws and
        /// the catch ends the export without the info message. Rendering happens before the try, so
        /// errors from rendering propagate to the caller.
        /// </summary>
        private async Task ExportFile(bool saveAs, string filePath, string format = "PDF") {
            var message = string.Empty;
            byte[] bytes;
            if (saveAs) {
                var fileFilter = string.Empty;
                switch (format) {
                    case "PDF":
                        fileFilter = "Adobe Reader|*.pdf|All(*.*)|*";
                        break;
                    case "Word":
                        fileFilter = "Word Documents|*.doc|All(*.*)|*";
                        break;
                    case "Excel":
                        fileFilter = "Excel Documents|*.xls|All(*.*)|*";
                        break;
                    default:
                        fileFilter = "All(*.*)|*";
                        break;
                }
                var dialog = new Microsoft.Win32.SaveFileDialog {
                    FileName = Report.FileName,
                    Filter = fileFilter
                };
                var dlgResult = dialog.ShowDialog();
                if (dlgResult != null && dlgResult == true) {
                    filePath = dialog.FileName;
                }
            }
            bytes = await GetExportReport(format);

            try {
                // FileMode.Create overwrites any existing file at that path.
                using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create)) {
                    stream.Write(bytes, 0, bytes.Length);
                }
                AddMessage(MessageType.Info, $"Saved {format} document", message);
            }
            catch (Exception ex) {
                message = ex.Message;
            }
        }

        /// <summary>
        /// Formats other than Excel render the report already loaded in the viewer. For Excel it
        /// looks for a sibling resource with "Excel" before the extension: "GoRoundReport.rdlc"
        /// becomes "…Reports.GoRoundReportExcel.rdlc". If that resource exists, it is rendered in a
        /// separate LocalReport with freshly fetched data; if not, the viewer's report is used.
        /// </summary>
        private async Task<byte[]> GetExportReport(string format) {

            if (format != "Excel") {
                return ((Microsoft.Reporting.WinForms.Report)ReportViewer.LocalReport).Render(format, "");
            }

            var excelLocation = $"{ReportLocation}{Report.Name.Replace(".rdlc", "")}Excel.rdlc";
            var reportExists = Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains(excelLocation);
            if (!reportExists) {
                return ((Microsoft.Reporting.WinForms.Report)ReportViewer.LocalReport).Render(format, "");
            }

            var local = new Microsoft.Reporting.WinForms.LocalReport {
                ReportEmbeddedResource = excelLocation
            };
            local.DataSources.Clear();
            var sources = local.GetDataSourceNames();
            // The Excel definition may declare its own data sources, so each is fetched again
            // through the report service rather than reused from the viewer.
            foreach (var source in sources) {
                var data = await ReportService.GetReportData(Report, source);
                var rds = new Microsoft.Reporting.WinForms.ReportDataSource(source, data);
                local.DataSources.Add(rds);
            }

            return ((Microsoft.Reporting.WinForms.Report)local).Render(format, "");
        }

        /// <summary>
        /// Reloads only while this screen is active and only for changes of the selected event, not
        /// of competitions or go-rounds. A report or report name must already be chosen.
        /// </summary>
        public async Task Handle(EventCompetitionChangedEvent message) {
            if (IsActive && EventCompetitionSelection != null && message.Payload.ChangedSelection == EventCompetitionSelectionType.Event) {
                if (Report != null || !string.IsNullOrEmpty(ReportName)) {
                    await LoadReport();
                }
            }
        }

        /// <summary>
        /// Leaves the report screen through the base class's home navigation.
        /// </summary>
        public void Done() {
            GoHome();
        }
    }

}
