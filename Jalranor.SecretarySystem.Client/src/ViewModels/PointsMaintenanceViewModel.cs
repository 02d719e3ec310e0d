/*
 * Backs a Caliburn.Micro screen where a secretary enters scores, times, ride codes, rerides,
 * turnouts and penalties for each contestant line item, and reviews standings next to them. The
 * constructor stores the injected services, subscribes this screen to the event aggregator,
 * resolves the event/competition selector and then runs Initialize. Initialize builds the bound
 * collections and loads the code lists. After that, SelectedItem drives the editor: choosing a
 * line item clears the message and reride state and repopulates the edit fields. SelectedRideCode
 * decides which code lists show and which score fields can be edited, and may open a reride dialog
 * before it commits a buckoff. Several flags depend on the active rodeo's type, and some features
 * are limited to the high-point wild horse race.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>
        , IHandleWithTask<EventCompetitionChangedEvent>
        , IHandle<WarnOnNavigationEvent>, IDataErrorInfo
    {
        private string _message;
        private string _standingsSubTitle;
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        private PointsLineItemModel _selectedItem;
        private StandingModel _selectedStandingItem;
        /// <summary>
        /// Reference rows behind the selectable code lists; StockScoresAreEditable looks up the
        /// chosen ride code's StockCanGetScore in the ride-code reference.
        /// </summary>
        private List<TurnoutCode> _turnoutCodesReference;
        private List<RerideCode> _rerideCodesReference;
        private List<RideCode> _rideCodesReference;
        /// <summary>
        /// The current picks in the three code drop-downs; SelectedRideCode's setter clears the
        /// turnout pick on every change.
        /// </summary>
        private SelectionModelBase<TurnoutCodeIds> _selectedTurnoutCode;
        private SelectionModelBase<RideCodeIds> _selectedRideCode;
        private SelectionModelBase<RerideCodeIds> _selectedRerideCode;
        private int? _selectedStockId;
        private decimal? _leftStock;
        private decimal? _leftRide;
        private decimal? _leftTotal;
        private decimal? _rightRide;
        private decimal? _rightStock;
        private decimal? _rightTotal;
        private decimal? _totalScore;
        private decimal? _time;
        private decimal? _totalTime;
        private bool _fieldPenalty;
        private bool _barrierPenalty;
        private bool _jerkDownPenalty;
        private int? _barrelPenalties;
        /// <summary>
        /// Scoring options tied to the selected event: decimal places shown, whether an average is
        /// computed, whether it counts the short go, and a places override for the average.
        /// </summary>
        private int _decimalPrecision;
        private bool _computeAverageForEvent;
        private bool _averageIncludesShortGo;
        private bool _turnoutCodeListVisible;
        private bool _rerideCodeListVisible;
        private bool _rideCodeListDisabled;
        private bool _completingReride;
        private bool _rejectingReride;
        private bool _completeRerideButtonVisible;
        private bool _rejectRerideButtonVisible;
        private string _instructionText;
        private bool _isLeftRideFocused;
        private bool _isTimeFocused;
        private bool _onlyEnterTotalScore;
        private bool _inSave;
        private bool _showStandingsGrid;
        private bool _showResultsPopup;
        private string _showStandingsButtonText;
        private List<PenaltyTypeModel> _penaltyTypes;
        private int? _averagePlacesOverride;
        private string _exportPath;

        // Cache for aggregate data
        private Dictionary<string, List<AggregateData>> _aggregateDataCache;
        /// <summary>
        /// Together with the cache dictionary, these fields record which rodeo the aggregate cache
        /// belongs to, when it was built, and whether points changed since the last aggregate. The
        /// constructor resets them to empty, null, MinValue and false.
        /// </summary>
        private int? _cachedRodeoId;
        private DateTime _cacheCreatedAt;
        private bool _hasDataChangedSinceLastAggregate;

        private IStandingsService StandingsService { get; }
        public IUserSettingService UserSettingService { get; set; }

        private IPointsService PointsService { get; }
        private IStockService StockService { get; }
        private IContractorService ContractorService { get; }
        private IDayMoneyCalculationService DayMoneyCalculationService { get; }
        private ICompetitionEventService CompetitionEventService { get; }
        private IRideResultService RideResultService { get; }
        private ITurnoutCodeService TurnoutCodeService { get; }
        private IEventEntryService EventEntryService { get; }
        private IEventPenaltyService EventPenaltyService { get; }
        private IRerideService RerideService { get; }
        private IWindowManager WindowManager { get; }
        private IRodeoUploadService UploadService { get; }
        private IPlacementService PlacementService { get; }
        private IApplicationSettingService ApplicationSettingService { get; }
        private IPayoffCalculationService PayoffCalculationService { get; }
        private IContestantEventService ContestantEventService { get; }
        private IExportService ExportService { get; }

        /// <summary>
        /// True only when a configuration list exists and at least one entry has BackToBack set; a
        /// null or empty list gives false.
        /// </summary>
        private bool IsBackToBack
        {
            get { return SelectedEventConfigurations != null && SelectedEventConfigurations.Any(s => s.BackToBack); }
        }

        /// <summary>
        /// Every dependency arrives through the constructor except the event/competition selector,
        /// which is taken from the IoC container.
        /// </summary>
        public PointsMaintenanceViewModel(IPointsService pointsService
                                        , IStockService stockService
                                        , IRideResultService rideResultService
                                        , ITurnoutCodeService turnoutCodeService
                                        , IRerideService rerideService, IStandingsService standingsService
                                        , IEventPenaltyService eventPenaltyService, ICompetitionEventService compEvtSvc
                                        , IEventEntryService eventEntryService
                                        , IApplicationSettingService applicationSettingService
                                        , IExportService exportService
                                        , IWindowManager windowManager
                                        , IRodeoUploadService uploadService
                                        , IPayoffCalculationService payoffCalculationService
                                        , IContestantEventService contestantEventService
                                        , IPlacementService placementService, IUserSettingService userSettingService
                                        , IContractorService contractorService, IDayMoneyCalculationService dayMoneyCalculationService)
        {
            PointsService = pointsService;
            StockService = stockService;
            RideResultService = rideResultService;
            TurnoutCodeService = turnoutCodeService;
            EventEntryService = eventEntryService;
            EventPenaltyService = eventPenaltyService;
            RerideService = rerideService;
            StandingsService = standingsService;
            WindowManager = windowManager;
            UploadService = uploadService;
            PayoffCalculationService = payoffCalculationService;
            ContestantEventService = contestantEventService;
            ApplicationSettingService = applicationSettingService;
            ExportService = exportService;
            PlacementService = placementService;
            UserSettingService = userSettingService;
            ContractorService = contractorService;
            DayMoneyCalculationService = dayMoneyCalculationService;
            CompetitionEventService = compEvtSvc;
            // Registers the screen for the handler interfaces it implements (competition-changed
            // and navigation-warning events), so the aggregator can deliver them from now on.
            EventAggregator.Subscribe(this);
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();

            // Initialize performance optimization fields
            _aggregateDataCache = new Dictionary<string, List<AggregateData>>();
            _cachedRodeoId = null;
            _cacheCreatedAt = DateTime.MinValue;
            _hasDataChangedSinceLastAggregate = false;

            // Initialize contains no await, so it runs to completion on the constructor's thread.
            // Any exception it throws is stored in the discarded Task rather than raised from the
            // constructor.
            _ = Initialize();
        }

        private async Task Initialize()
        {
            // The collections are created first because the notifications, view refreshes and team
            // checks below read them. A fresh instance replaces any earlier one, so bindings need
            // the property-change notices that follow.
            RideCodes = new BindableCollection<SelectionModelBase<RideCodeIds>>();
            RerideCodes = new BindableCollection<SelectionModelBase<RerideCodeIds>>();
            TurnoutCodes = new BindableCollection<SelectionModelBase<TurnoutCodeIds>>();
            PointsList = new BindableCollection<PointsLineItemModel>();
            StandingList = new ObservableCollection<StandingModel>();
            AvailableStock = new BindableCollection<StockModel>();
            
            // Refreshing the default collection view makes grids bound to the new instance redraw.
            // The team flags come out false here because both lists are still empty.
            NotifyOfPropertyChange(() => PointsList);
            CollectionViewSource.GetDefaultView(PointsList).Refresh();
            NotifyOfPropertyChange(() => PointsDataHasTeams);

            NotifyOfPropertyChange(() => StandingList);
            CollectionViewSource.GetDefaultView(StandingList).Refresh();
            NotifyOfPropertyChange(() => StandingsDataHasTeams);

            Title = "Points Maintenance";
            GetRideCodes();
            GetRerideCodes();
            GetTurnoutCodes();
            GetPenaltyTypes(SelectedEventIds);
            // Starts with no line item selected, so the edit fields open empty.
            SetSelectedItem(null, true);
            Message = string.Empty;
            PopulateComputeAverageFromEvent();

            // A setting object that exists supplies its Result as the export path. Only a null
            // setting object falls back to the empty string.
            var exportPath = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.ScoreboardExportPath);
            if (exportPath != null)
            {
                _exportPath = exportPath.Result;
            }
            else
            {
                _exportPath = string.Empty;
            }
        }
        
        /// <summary>
        /// Always Collapsed; being static, it gives XAML a fixed value to bind to.
        /// </summary>
        public static Visibility Vis
        {
            get { return Visibility.Collapsed; }
        }

        public PointsLineItemModel SelectedItem
        {
            get { return _selectedItem; }
            // The field is assigned before EnableTurnoutButton is read, because that property
            // inspects SelectedItem and must see the new item. Switching items also cancels any
            // reride in progress and clears the message before the edit fields are refilled.
            set
            {
                _selectedItem = value;
                if (value != null)
                {
                    _selectedItem.EnableTurnoutButton = EnableTurnoutButton;
                }
                NotifyOfPropertyChange("SelectedItem");

                CompletingReride = false;
                Message = string.Empty;
                PopulateEditFields(false);
            }
        }
        public StandingModel SelectedStandingItem
        {
            get { return _selectedStandingItem; }
            set
            {
                _selectedStandingItem = value;
                NotifyOfPropertyChange("SelectedStandingItem");
            }
        }

        /// <summary>
        /// The turnout is allowed when nothing is selected or when the selected item has no ride
        /// points yet.
        /// </summary>
        public bool EnableTurnout
        {
            get { return SelectedItem == null || !SelectedItem.HasRidePoints; }
        }

        public bool ShowStandingsGrid
        {
            get { return _showStandingsGrid; }
            set
            {
                _showStandingsGrid = value;
                NotifyOfPropertyChange("ShowStandingsGrid");
            }
        }
        public bool ShowResultsPopup
        {
            get { return _showResultsPopup; }
            set
            {
                _showResultsPopup = value;
                NotifyOfPropertyChange("ShowResultsPopup");
            }
        }
        public string ShowStandingsButtonText
        {
            get { return _showStandingsButtonText; }
            set
            {
                _showStandingsButtonText = value;
                NotifyOfPropertyChange("ShowStandingsButtonText");
            }
        }

        #region Loading Functionality
        
        /// <summary>
        /// Busy flags for bindings; each setter raises its own change notice.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading 
        { 
            get { return _isLoading; }
            set { _isLoading = value; NotifyOfPropertyChange(() => IsLoading); }
        }
        
        private bool _isSaving;
        public bool IsSaving
        {
            get { return _isSaving; }
            set { _isSaving = value; NotifyOfPropertyChange(() => IsSaving); }
        }

        #endregion

        #region RideCodes
        public SelectionModelBase<RideCodeIds> SelectedRideCode
        {
            get { return _selectedRideCode; }
            // The change notice is raised from a thread-pool task, so the setter does not wait for
            // it.
            set
            {
                _selectedRideCode = value;
                Task.Run(() => NotifyOfPropertyChange("SelectedRideCode"));

                // Choosing BuckedOff for an item whose first ride is not already a buckoff opens
                // the reride dialog. The list and editability updates then wait for the dialog's
                // continuation, which is why the method returns early.
                if (SelectedItem != null && _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.BuckedOff && (SelectedItem.FirstRide == null || SelectedItem.FirstRide.RideCodeId != RideCodeIds.BuckedOff))
                {
                    ActionShowRerideDialog().ContinueWith(x =>
                                              {
                                                  // The choice is undone if the dialog returns false
                                                  // or the first ride still is not a buckoff. The ride
                                                  // code goes back to the first ride's code, or
                                                  // Competed when there is none, and the reride and
                                                  // turnout picks are cleared. Example: first ride
                                                  // Competed, user picks BuckedOff, dialog cancelled,
                                                  // so SelectedRideCode is set back to Competed.
                                                  if (!x.Result || SelectedItem?.FirstRide == null || SelectedItem.FirstRide.RideCodeId != RideCodeIds.BuckedOff)
                                                  {
                                                      // Setting the property again re-enters this setter,
                                                      // but it cannot reopen the dialog. The restored code
                                                      // is either not BuckedOff or matches a first ride
                                                      // that is already a buckoff, and both fail the check
                                                      // above.
                                                      SelectedRideCode = RideCodes.FirstOrDefault(y => y.SelectionItem == (SelectedItem?.FirstRide?.RideCodeId ?? RideCodeIds.Competed));
                                                      SelectedRerideCode = null;
                                                      SelectedTurnoutCode = null;
                                                  }

                                                  TurnoutCodeListVisible = _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.Turnout;
                                                  RerideCodeListVisible = _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.BuckedOff;
                                                  SelectedTurnoutCode = null;
                                                  NotifyOfPropertyChange(() => ScoresAreEditable);
                                                  NotifyOfPropertyChange(() => StockScoresAreEditable);
                                                  NotifyOfPropertyChange(() => TotalScoreEditable);
                                              });
                    return;
                }

                // The turnout list shows only for the Turnout code and the reride list only for
                // BuckOff. Any ride-code change clears the chosen turnout.
                TurnoutCodeListVisible = _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.Turnout;
                RerideCodeListVisible = _selectedRideCode != null && _selectedRideCode.SelectionItem == RideCodeIds.BuckedOff;
                SelectedTurnoutCode = null;
                NotifyOfPropertyChange(() => ScoresAreEditable);
                NotifyOfPropertyChange(() => StockScoresAreEditable);
                NotifyOfPropertyChange(() => TotalScoreEditable);
            }
        }

        /// <summary>
        /// Total-score editing follows ScoresAreEditable exactly, and IsTotalReadOnly is its
        /// inverse for read-only bindings.
        /// </summary>
        public bool IsTotalReadOnly => !TotalScoreEditable;

        public bool TotalScoreEditable => ScoresAreEditable;

        /// <summary>
        /// Scores can be typed only for a Competed ride; with no ride code selected this is false.
        /// </summary>
        public bool ScoresAreEditable { get { return SelectedRideCode != null && SelectedRideCode.SelectionItem == RideCodeIds.Competed; } }
        public bool StockScoresAreEditable
        {
            // Turnout never allows stock scores. Any other code defers to its reference entry's
            // StockCanGetScore. A code missing from the reference falls back to a default RideCode
            // instead of returning null.
            get { return SelectedRideCode != null && SelectedRideCode.SelectionItem != RideCodeIds.Turnout && (RideCodesReference.FirstOrDefault(x => x.RideCodeId == SelectedRideCode.SelectionItem) ?? new RideCode()).StockCanGetScore; }
        }
        
        /// <summary>
        /// Turns on team columns: a row counts as a team entry only when its Team exists and has a
        /// Number above zero, so number 0 means no team.
        /// </summary>
        public bool PointsDataHasTeams
        {
            get { return PointsList != null && PointsList.Any(x => x.Team != null && x.Team.Number > 0); }
        }

        public bool StandingsDataHasTeams
        {
            get { return StandingList != null && StandingList.Any(x => x.Team != null && x.Team.Number > 0); }
        }

        /// <summary>
        /// The focus target depends on which lists are visible or disabled, so each of these
        /// setters also raises ElementNameToFocus.
        /// </summary>
        public bool TurnoutCodeListVisible
        {
            get { return _turnoutCodeListVisible; }
            set
            {
                _turnoutCodeListVisible = value;
                NotifyOfPropertyChange("TurnoutCodeListVisible");
                NotifyOfPropertyChange(() => ElementNameToFocus);
            }
        }
        

        public bool RerideCodeListVisible
        {
            get { return _rerideCodeListVisible; }
            set
            {
                _rerideCodeListVisible = value;
                NotifyOfPropertyChange("RerideCodeListVisible");
                NotifyOfPropertyChange(() => ElementNameToFocus);
            }
        }

        /// <summary>
        /// Also raises the inverse property so bindings on either form update together.
        /// </summary>
        public bool RideCodeListDisabled
        {
            get { return _rideCodeListDisabled; }
            set
            {
                _rideCodeListDisabled = value;
                NotifyOfPropertyChange("RideCodeListDisabled");
                NotifyOfPropertyChange(() => RideCodeListNotDisabled);
                NotifyOfPropertyChange(() => ElementNameToFocus);
            }
        }

        public bool RideCodeListNotDisabled
        {
            get { return !RideCodeListDisabled; }
        }

        /// <summary>
        /// Visibility of the reride action buttons and the flags marking a reride being rejected or
        /// completed. The SelectedItem setter resets CompletingReride whenever a new item is
        /// chosen.
        /// </summary>
        public bool CompleteRerideButtonVisible
        {
            get { return _completeRerideButtonVisible; }
            set 
            { 
                _completeRerideButtonVisible = value; 
                NotifyOfPropertyChange("CompleteRerideButtonVisible"); 
            }
        }

        public bool RejectRerideButtonVisible
        {
            get { return _rejectRerideButtonVisible; }
            set 
            { 
                _rejectRerideButtonVisible = value; 
                NotifyOfPropertyChange("RejectRerideButtonVisible"); 
            }
        }

        public bool RejectingReride
        {
            get { return _rejectingReride; }
            set { _rejectingReride = value; NotifyOfPropertyChange("RejectingReride"); }
        }

        public bool CompletingReride
        {
            get { return _completingReride; }
            set { _completingReride = value; NotifyOfPropertyChange("CompletingReride"); }
        }

        public string InstructionText
        {
            get { return _instructionText; }
            set { _instructionText = value; NotifyOfPropertyChange("InstructionText"); }
        }

        public SelectionModelBase<RerideCodeIds> SelectedRerideCode
        {
            get { return _selectedRerideCode; }
            set
            {
                _selectedRerideCode = value;
                NotifyOfPropertyChange("SelectedRerideCode");
            }
        }
        
        public int? SelectedStockId
        {
            get { return _selectedStockId; }
            set
            {
                _selectedStockId = value;
                NotifyOfPropertyChange("SelectedStockId");
            }
        }

        public SelectionModelBase<TurnoutCodeIds> SelectedTurnoutCode
        {
            get { return _selectedTurnoutCode; }
            set
            {
                _selectedTurnoutCode = value;
                NotifyOfPropertyChange("SelectedTurnoutCode");
            }
        }

        public bool IsLeftRideFocused
        {
            get { return _isLeftRideFocused; }
            set { _isLeftRideFocused = value; NotifyOfPropertyChange("IsLeftRideFocused"); }
        }

        /// <summary>
        /// Any selected event of the Riding type makes the label Score; with no selection or only
        /// timed events it reads Time. The underscore marks the WPF access key.
        /// </summary>
        public string RemoveLabel
        {
            get
            {
                return SelectedEventIds != null && SelectedEventIds.Count(x => LegacyUtil.GetEventType(x) == EventType.Riding) > 0 ? "Re_move Score" : "Re_move Time";
            }
        }

        public bool IsTimeFocused
        {
            get { return _isTimeFocused; }
            set { _isTimeFocused = value; NotifyOfPropertyChange("IsTimeFocused"); }
        }

        public bool OnlyEnterTotalScore
        {
            get { return _onlyEnterTotalScore; }
            // The requested value is stored and, when true, SetSelectedItem runs with it in place.
            // Only after that is it forced back to false for rodeos other than the high-point wild
            // horse race.
            set
            {
                _onlyEnterTotalScore = value;
                if (_onlyEnterTotalScore)
                {
                    SetSelectedItem(SelectedItem, false);
                }
                if (ActiveRodeo.RodeoType.RodeoTypeId != RodeoTypeIds.HighPointWildHorseRace)
                    _onlyEnterTotalScore = false; // ONLY available on Wild Horse race

                // The final value is saved as the user setting through bool.ToString, so as "True"
                // or "False".
                UserSettingService.SaveUserSetting(UserSettingType.OnlyEnterTotalScore, _onlyEnterTotalScore.ToString());
                NotifyOfPropertyChange("OnlyEnterTotalScore");
                // The left/right score fields and total editability depend on this flag, so they
                // are refreshed with it.
                NotifyOfPropertyChange(() => ShowLeftRightScores);
                NotifyOfPropertyChange(() => TotalScoreEditable);
            }
        }

        /// <summary>
        /// With an item selected, a reride needs selected events and no turnout on the item; with
        /// no item, selected events alone decide.
        /// </summary>
        public bool ShowRerideButton => (SelectedItem != null ? (SelectedEventIds != null && !SelectedItem.HasTurnout) : (SelectedEventIds != null));

        /// <summary>
        /// The wild horse race rodeo type hides the buckoff and turnout buttons. The
        /// null-conditional makes a missing RodeoType count as a non-wild-horse rodeo.
        /// </summary>
        public bool ShowBuckoffButton => (ActiveRodeo.RodeoType?.RodeoTypeId != RodeoTypeIds.HighPointWildHorseRace);

        /// <summary>
        /// The total-only checkbox appears only for the wild horse race when at least one selected
        /// event is a Riding event.
        /// </summary>
        public bool ShowTotalScoreCheckbox => (ActiveRodeo.RodeoType?.RodeoTypeId == RodeoTypeIds.HighPointWildHorseRace && SelectedEventIds != null && SelectedEventIds.Any(x => LegacyUtil.GetEventType(x) == EventType.Riding));

        public bool ShowTurnoutButton => ActiveRodeo.RodeoType?.RodeoTypeId != RodeoTypeIds.HighPointWildHorseRace;

        /// <summary>
        /// Reads SelectedItem.HasRidePoints directly, so SelectedItem must be non-null when this is
        /// evaluated. The SelectedItem setter reads it only inside its null check.
        /// </summary>
        public bool EnableTurnoutButton => ActiveRodeo.RodeoType?.RodeoTypeId != RodeoTypeIds.HighPointWildHorseRace && !SelectedItem.HasRidePoints;

        #endregion

        public bool ShowLeftRightScores => !OnlyEnterTotalScore;

        public string StandingsSubTitle
        {
            get { return _standingsSubTitle; }
            set 
            { 
                _standingsSubTitle = value; 
                NotifyOfPropertyChange("StandingsSubTitle"); 
            }
        }

        public string Message
        {
            get { return _message; }
            // Setting Message also refreshes ShowMessage, which treats null, empty and
            // whitespace-only text as no message.
            set { _message = value; NotifyOfPropertyChange("Message"); NotifyOfPropertyChange(() => ShowMessage); }
        }

        private string _messageTextStyle;
        public string MessageTextStyle
        {
            get { return _messageTextStyle; }
            set { _messageTextStyle = value; NotifyOfPropertyChange("MessageTextStyle"); }
        }

        public bool ShowMessage => !string.IsNullOrWhiteSpace(Message);

        /// <summary>
        /// Bound lists for the grids and drop-downs. Initialize creates the code, points, standings
        /// and stock lists; contractors are not created there.
        /// </summary>
        public BindableCollection<SelectionModelBase<RideCodeIds>> RideCodes { get; set; }
        public BindableCollection<SelectionModelBase<RerideCodeIds>> RerideCodes { get; set; }
        public BindableCollection<SelectionModelBase<TurnoutCodeIds>> TurnoutCodes { get; set; }
        public BindableCollection<PointsLineItemModel> PointsList { get; set; }
        public ObservableCollection<StandingModel> StandingList { get; set; }
        public BindableCollection<ContractorModel> AvailableContractors { get; set; }
        public BindableCollection<StockModel> AvailableStock { get; set; }

        public List<TurnoutCode> TurnoutCodesReference
        {
            get { return _turnoutCodesReference; }
            set { _turnoutCodesReference = value;NotifyOfPropertyChange("TurnoutCodesReference");}
        }

        public List<RerideCode> RerideCodesReference
        {
            get { return _rerideCodesReference; } 
            set { _rerideCodesReference = value;NotifyOfPropertyChange("RerideCodesReference");}
        }
        
        private bool _useRealTimeScoring;
    }
}
