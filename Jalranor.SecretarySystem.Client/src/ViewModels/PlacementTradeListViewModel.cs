/*
 * Downloads the trade list for the active rodeo through a download runner, turns each downloaded
 * trade into a display row, and shows the rows in a collection view narrowed by three cascading
 * selections: event, go and competition. FillFilters rebuilds those selection lists from the
 * loaded rows. The selection setters call it again, so picking an event rebuilds the gos and
 * competitions, and picking a go rebuilds the competitions. Reading SelectedItemsText recomputes
 * the selected count and the single-row detail fields, so raising a change for that property is
 * how selection changes reach the screen. Printing builds a WPF FlowDocument of grouped tables
 * from either every row or only the rows the view shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Download.Events;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class PlacementTradeListViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Rows from the last download. The cached view in _turnoutsAndTradesView wraps this exact
        /// collection, so replacing the collection also needs the cached view reset, as
        /// DownloadTurnoutsAndTrades does.
        /// </summary>
        private ObservableCollection<ListPlacementTradeListDisplayModel> _turnoutsAndTrades;
        private ListPlacementTradeListDisplayModel _selectedTurnoutOrTrade;
        private bool _inProgress;
        /// <summary>
        /// Token source for downloads. UpdateTurnoutAndTradesData creates it, or replaces it once
        /// cancelled, and CancelDownload cancels it; DownloadTurnoutsAndTrades reads its Token, so
        /// UpdateTurnoutAndTradesData has to run before a download.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _heading;
        private string _message;
        /// <summary>
        /// Built lazily by the TurnoutsAndTradesView getter and set back to null after a download
        /// so the next read wraps the new rows.
        /// </summary>
        private ICollectionView _turnoutsAndTradesView;
        private bool _downloadComplete;
        private Rodeo _selectedRodeo;
        private readonly IApplicationSettingService ApplicationSettingService;
        private IPayoffCalculationService _payoffCalculationService;
        private string _action;
        private ContestantEventViewModel _contestantEventVM;
        private IList _selectedItems;
        private int _selectedCount;
        /// <summary>
        /// True while FillFilters runs. The event and go setters skip their own rebuild while it is
        /// set, and a nested FillFilters call returns at once.
        /// </summary>
        private bool doingFilterChange = false;
        /// <summary>
        /// Lets LoadInit do its setup on the first call only.
        /// </summary>
        private bool _loadedAlreadyFired = false;
        private bool _saveInProgress;
        private BindableCollection<SelectionModelBase<EventIds>> _events;
        private BindableCollection<SelectionModelBase<int>> _gos;
        private BindableCollection<SelectionModelBase<string>> _competitions;

        /// <summary>
        /// True only when exactly one row is selected; it gates the detail area filled by
        /// UpdateSelectedItemArea.
        /// </summary>
        private bool _itemIsSelected;
        private string _selectedItemEventCode;
        private string _selectedItemPerfInfo;
        private string _selectedItemMemberName;
        private string _selectedItemPhoneDetailLine;
        private string _selectedItemToDetailLine;
        private string _selectedItemStockDetailLine;
        private string _selectedItemMessagesText;
        private string _selectedItemCityState;
        private string _selectedItemGoPositionInfo;

        private SelectionModelBase<EventIds> _selectedEvent;
        private SelectionModelBase<int> _selectedGo;
        private SelectionModelBase<string> _selectedCompetition;

        /// <summary>
        /// Raw flag behind HasResults; the getter also requires that no download or save is
        /// running.
        /// </summary>
        private bool _hasResults;
        private bool _hasListItems;
        private string _detailedResults;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the injected services, takes the rodeo from ApplicationState.ActiveRodeo, starts
        /// the three filter lists empty, and subscribes to the runner's progress events so that
        /// their text reaches Message.
        /// </summary>
        public PlacementTradeListViewModel(IRodeoService rodeoService, 
                                   IEventService eventService,
                                   IContestantService contestantService,
                                   IContestantEventService contestantEventService,
                                   ICompetitionEventService competitionEventService,
                                   ITeamService teamService,
                                   IContractorService contractorService,
                                   IEventEntryService eventEntryService,
                                   ITradeService tradeService,
                                   IApplicationSettingService applicationSettingService,
                                   IFeeMaintenanceService feeMaintenanceService,
                                   IEventFeeConfigurationService eventFeeConfigurationService,
                                   IRideResultService rideResultService,
                                   ITurnoutsAndTradesService turnoutsAndTradesService,
                                   IEventConfigurationService eventConfigurationService,
                                   IUserSettingService userSettingService,
                                   IWindowManager windowManager,
                                   IDownloadRunner downloadRunner,
                                   IPayoffCalculationService payoffCalculationService)
        {
            RodeoService = rodeoService;
            EventService = eventService;
            ContestantService = contestantService;
            ContestantEventService = contestantEventService;
            CompetitionEventService = competitionEventService;
            TeamService = teamService;
            ContractorService = contractorService;
            EventEntryService = eventEntryService;
            TradeService = tradeService;
            FeeMaintenanceService = feeMaintenanceService;
            EventFeeConfigurationService = eventFeeConfigurationService;
            RideResultService = rideResultService;
            TurnoutsAndTradesService = turnoutsAndTradesService;
            EventConfigurationService = eventConfigurationService;
            // Download and print both stop with an error heading while this is null.
            SelectedRodeo = ApplicationState.ActiveRodeo;
            
            Events = new BindableCollection<SelectionModelBase<EventIds>>();
            Gos = new BindableCollection<SelectionModelBase<int>>();
            Competitions = new BindableCollection<SelectionModelBase<string>>();
            
            // The contestant event view model comes from the IoC container, not from the
            // constructor arguments.
            MyContestantEventViewModel = IoC.Get<ContestantEventViewModel>();
            WindowManager = windowManager;
            // Sets the starting heading, action caption and instruction message that the screen
            // shows before any download.
            SetTitle();
            ApplicationSettingService = applicationSettingService;
            PayoffCalculationService = payoffCalculationService;
            UserSettingService = userSettingService;

            // Download Service
            DownloadRunner = downloadRunner;
            // Each progress event from the runner replaces Message through
            // DownloadRunnerProgressChangedHandler.
            DownloadRunner.ProgressChanged += DownloadRunnerProgressChangedHandler;
        }

        #endregion

        #region Download Progress Event Handlers

        private void DownloadRunnerProgressChangedHandler(object sender, ProgressEventArgs e)
        {
            // Replaces the text instead of appending to it, so only the latest progress line
            // shows. GetDownloadProgress, by contrast, stacks the steps.
            Message = e.Message;
        }

        #endregion

        public IUserSettingService UserSettingService { get; }

        #region Properties

        public IRodeoService RodeoService { get; set; }

        public IEventService EventService { get; set; }

        public IContestantService ContestantService { get; set; }

        public IContestantEventService ContestantEventService { get; set; }

        public ICompetitionEventService CompetitionEventService { get; set; }
        
        public ITeamService TeamService { get; set; }
       
        public IContractorService ContractorService { get; set; }
       
        public IEventEntryService EventEntryService { get; set; }
       
        public ITradeService TradeService { get; set; }
        
        public IFeeMaintenanceService FeeMaintenanceService { get; set; }
       
        public IRideResultService RideResultService { get; set; }
        
        public IEventFeeConfigurationService EventFeeConfigurationService { get; set; }

        public ITurnoutsAndTradesService TurnoutsAndTradesService { get; set; }

        public IEventConfigurationService EventConfigurationService { get; set; }

        public IWindowManager WindowManager { get; set; }

        public ContestantEventViewModel MyContestantEventViewModel
        {
            get => _contestantEventVM;
            set
            {
                _contestantEventVM = value;
                NotifyOfPropertyChange(() => MyContestantEventViewModel);
            }
        }

        /// <summary>
        /// Null and empty both read back as an empty string. Setting a different value refreshes
        /// the view, which runs TurnoutsAndTradesFilter again on every row.
        /// </summary>
        public string Filter
        {
            get
            {
                if (string.IsNullOrEmpty(_filter)) { return string.Empty; }
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    NotifyOfPropertyChange(() => Filter);

                    //Refresh Display Lists
                    if (TurnoutsAndTradesView != null)
                    {
                        TurnoutsAndTradesView.Refresh();
                        NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                    }
                }
            }
        }
        private string _filter { get; set; }

        public IViewAware ParentScreen => this;

        public string CurrentItemElementNameToFocus => "";

        /// <summary>
        /// Receives the selection list from the view. Each row's IsSelected is set to whether the
        /// list holds that row, so the flags match the grid. The count, the text and the detail
        /// area then follow through the SelectedItemsText notice.
        /// </summary>
        public IList SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value;
                if (_selectedItems != null && _turnoutsAndTrades != null)
                {
                    foreach (var turnOutOrTradeItem in _turnoutsAndTrades)
                    {
                        turnOutOrTradeItem.IsSelected = _selectedItems.Contains(turnOutOrTradeItem);
                    }
                }

                NotifyOfPropertyChange(() => SelectedItems);
                NotifyOfPropertyChange(() => SelectedItemsText);
                NotifyOfPropertyChange(() => SelectedCount);
                NotifyOfPropertyChange(() => HasResults);

                // Exactly one selected row turns the detail area on. Zero rows, or two or more
                // rows, leave it off.
                ItemIsSelected = _selectedItems != null && _selectedItems.Count == 1;
            }
        }

        public bool ItemIsSelected
        {
            get => _itemIsSelected;
            set
            {
                _itemIsSelected = value;
                NotifyOfPropertyChange(() => ItemIsSelected);
            }
        }

        public string SelectedItemEventCode
        {
            get => _selectedItemEventCode;
            set
            {
                _selectedItemEventCode = value;
                NotifyOfPropertyChange(() => SelectedItemEventCode);
            }
        }

        public string SelectedItemPerfInfo
        {
            get => _selectedItemPerfInfo;
            set
            {
                _selectedItemPerfInfo = value;
                NotifyOfPropertyChange(() => SelectedItemPerfInfo);
            }
        }

        public string SelectedItemMemberName
        {
            get => _selectedItemMemberName;
            set
            {
                _selectedItemMemberName = value;
                NotifyOfPropertyChange(() => SelectedItemMemberName);
            }
        }

        public string SelectedItemPhoneDetailLine
        {
            get => _selectedItemPhoneDetailLine;
            set
            {
                _selectedItemPhoneDetailLine = value;
                NotifyOfPropertyChange(() => SelectedItemPhoneDetailLine);
            }
        }

        public string SelectedItemToDetailLine
        {
            get => _selectedItemToDetailLine;
            set
            {
                _selectedItemToDetailLine = value;
                NotifyOfPropertyChange(() => SelectedItemToDetailLine);
            }
        }

        public string SelectedItemStockDetailLine
        {
            get => _selectedItemStockDetailLine;
            set
            {
                _selectedItemStockDetailLine = value;
                NotifyOfPropertyChange(() => SelectedItemStockDetailLine);
            }
        }

        public string SelectedItemMessagesText
        {
            get => _selectedItemMessagesText;
            set
            {
                _selectedItemMessagesText = value;
                NotifyOfPropertyChange(() => SelectedItemMessagesText);
            }
        }

        public string SelectedItemCityState
        {
            get => _selectedItemCityState;
            set
            {
                _selectedItemCityState = value;
                NotifyOfPropertyChange(() => SelectedItemCityState);
            }
        }

        public string SelectedItemGoPositionInfo
        {
            get => _selectedItemGoPositionInfo;
            set
            {
                _selectedItemGoPositionInfo = value;
                NotifyOfPropertyChange(() => SelectedItemGoPositionInfo);
            }
        }

        /// <summary>
        /// Keeps ItemIsSelected in step with the count: a count of 1 sets it true, and any other
        /// count sets it false.
        /// </summary>
        public int SelectedCount
        {
            get => _selectedCount;
            set
            {
                _selectedCount = value;
                NotifyOfPropertyChange(() => SelectedCount);
                ItemIsSelected = _selectedCount == 1;
            }
        }

        /// <summary>
        /// Picking an event calls FillFilters(false, false, true). That rebuilds the go list for
        /// this event and the competition list for its first go, and then the view is refreshed.
        /// FillFilters writes the backing field directly, so it never re-enters this setter.
        /// </summary>
        public SelectionModelBase<EventIds> SelectedEvent
        {
            get => _selectedEvent;
            set
            {
                _selectedEvent = value;
                NotifyOfPropertyChange(() => SelectedEvent);

                //Events filter
                if (!doingFilterChange)
                {
                    FillFilters(false, false, true);

                    //Refresh Display Lists
                    if (TurnoutsAndTradesView != null)
                    {
                        TurnoutsAndTradesView.Refresh();
                        NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                    }
                }
            }
        }

        /// <summary>
        /// Picking a go calls FillFilters(false, false, false), which rebuilds only the
        /// competitions, drawn from rows that match the current event and this go.
        /// </summary>
        public SelectionModelBase<int> SelectedGo
        {
            get => _selectedGo;
            set
            {
                _selectedGo = value;
                NotifyOfPropertyChange(() => SelectedGo);

                //Gos filter
                if (!doingFilterChange)
                {
                    FillFilters(false, false, false);

                    //Refresh Display Lists
                    if (TurnoutsAndTradesView != null)
                    {
                        TurnoutsAndTradesView.Refresh();
                        NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                    }
                }
            }
        }

        /// <summary>
        /// No list depends on the competition, so a change here only filters the view again.
        /// </summary>
        public SelectionModelBase<string> SelectedCompetition
        {
            get => _selectedCompetition;
            set
            {
                _selectedCompetition = value;
                NotifyOfPropertyChange(() => SelectedCompetition);

                //Competitions filter
                if (!doingFilterChange)
                {
                    //Refresh Display Lists
                    if (TurnoutsAndTradesView != null)
                    {
                        TurnoutsAndTradesView.Refresh();
                        NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                    }
                }
            }
        }

        /// <summary>
        /// Blanks all nine detail strings first, so a deselection or a multi-row selection leaves
        /// the area empty. The strings are filled again only when exactly one row is selected and a
        /// row is passed in.
        /// </summary>
        private void UpdateSelectedItemArea(ListPlacementTradeListDisplayModel selItem)
        {
            SelectedItemPerfInfo = "";
            SelectedItemEventCode = "";
            SelectedItemMemberName = "";
            SelectedItemPhoneDetailLine = "";
            SelectedItemToDetailLine = "";
            SelectedItemStockDetailLine = "";
            SelectedItemMessagesText = "";
            SelectedItemCityState = "";
            SelectedItemGoPositionInfo = "";

            if (ItemIsSelected && selItem != null)
            {
                SelectedItemPerfInfo = $"{selItem.PerformanceDescription} - {selItem.PerformanceStartDateStr}";
                // Two spaces separate the go round text from the position. For example, go round
                // text R at position 3 gives "R  Position 3".
                SelectedItemGoPositionInfo = $"{selItem.GoRound}  Position {selItem.Position}";
                SelectedItemEventCode = StringUtil.SafeTrim(selItem.EventName);
                // The buddy part is added only when BuddyGroupNumber holds non-blank text. With
                // group 17, the line is the person name followed by three spaces and "Buddy: 17".
                SelectedItemMemberName = $"{selItem.PersonName}{(string.IsNullOrWhiteSpace(selItem.BuddyGroupNumber) ? "" : $"   Buddy: {selItem.BuddyGroupNumber}")}";
                SelectedItemCityState = $"{StringUtil.SafeTrim(selItem.CityState)}";
                SelectedItemPhoneDetailLine = $"{selItem.FormattedCell}";
                SelectedItemToDetailLine = $"{StringUtil.SafeTrim(selItem.TurnoutDescription)}";
                SelectedItemStockDetailLine = $"{StringUtil.SafeTrim(selItem.StockName)}";
                // The messages text stays blank even when a row is selected.
                SelectedItemMessagesText = "";
            }
        }

        /// <summary>
        /// The getter has side effects. It counts IsSelected rows across the whole collection,
        /// including rows the filter hides, stores the count in SelectedCount and ItemIsSelected,
        /// and refills the detail area from the single selected row. Raising a change for this
        /// property makes the view read it again, and that read is what runs this work.
        /// </summary>
        public string SelectedItemsText
        {
            get
            {
                //List has results and checkboxes..
                var selTurnoutsAndTrades = _turnoutsAndTrades?.Where(x => x.IsSelected).ToList();
                var count = selTurnoutsAndTrades?.Count ?? 0;

                SelectedCount = count;
                ItemIsSelected = count == 1;
                UpdateSelectedItemArea(ItemIsSelected ? selTurnoutsAndTrades?.First() : null);
                NotifyOfPropertyChange(() => HasResults);
                // Pluralises the noun: a count of 0 gives "0 items selected", 1 gives "1 item
                // selected" and 4 gives "4 items selected".
                return $"{count} item{(count == 1 ? "" : "s")} selected";
            }
        }

        /// <summary>
        /// Assigning through this setter refreshes the view and the selection text. FillFilters
        /// writes _events directly instead, so its rebuild does not pass through here.
        /// </summary>
        public BindableCollection<SelectionModelBase<EventIds>> Events
        {
            get => _events;
            set
            {
                _events = value;
                NotifyOfPropertyChange(() => Events);
                RefreshEventsFilter();
            }
        }

        public BindableCollection<SelectionModelBase<int>> Gos
        {
            get => _gos;
            set
            {
                _gos = value;
                NotifyOfPropertyChange(() => Gos);
                RefreshGosFilter();
            }
        }

        public BindableCollection<SelectionModelBase<string>> Competitions
        {
            get => _competitions;
            set
            {
                _competitions = value;
                NotifyOfPropertyChange(() => Competitions);
                RefreshCompetitionsFilter();
            }
        }

        /// <summary>
        /// Runs the filter again, makes the view read SelectedItemsText again so the selection
        /// details follow, and sets HasListItems from whether any row survives the filter. A null
        /// view gives false.
        /// </summary>
        private void RefreshEventsFilter()
        {
            //Refresh Display Lists
            if (TurnoutsAndTradesView != null)
            {
                TurnoutsAndTradesView.Refresh();
                NotifyOfPropertyChange(() => TurnoutsAndTradesView);
            }
            NotifyOfPropertyChange(() => SelectedItemsText);
            HasListItems = _turnoutsAndTradesView?.IsEmpty == false;
        }

        /// <summary>
        /// Same steps as RefreshEventsFilter; the go list has no effect of its own here.
        /// </summary>
        private void RefreshGosFilter()
        {
            //Refresh Display Lists
            if (TurnoutsAndTradesView != null)
            {
                TurnoutsAndTradesView.Refresh();
                NotifyOfPropertyChange(() => TurnoutsAndTradesView);
            }
            NotifyOfPropertyChange(() => SelectedItemsText);
            HasListItems = _turnoutsAndTradesView?.IsEmpty == false;
        }

        private void RefreshCompetitionsFilter()
        {
            //Refresh Display Lists
            if (TurnoutsAndTradesView != null)
            {
                TurnoutsAndTradesView.Refresh();
                NotifyOfPropertyChange(() => TurnoutsAndTradesView);
            }
            NotifyOfPropertyChange(() => SelectedItemsText);
            HasListItems = _turnoutsAndTradesView?.IsEmpty == false;
        }

        private void _events_item_changed(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Events);
            RefreshEventsFilter();
        }

        private void _gos_item_changed(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Gos);
            RefreshGosFilter();
        }

        private void _competitions_item_changed(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Competitions);
            RefreshCompetitionsFilter();
        }

        private void _events_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Events);
            RefreshEventsFilter();
        }

        private void _gos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Gos);
            RefreshGosFilter();
        }

        private void _competitions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Competitions);
            RefreshCompetitionsFilter();
        }

        /// <summary>
        /// A new collection does not rebuild the cached view, which still wraps the previous
        /// collection. After assigning, DownloadTurnoutsAndTrades clears _turnoutsAndTradesView so
        /// that the next read builds a view over the new rows.
        /// </summary>
        public ObservableCollection<ListPlacementTradeListDisplayModel> TurnoutsAndTrades
        {
            get => _turnoutsAndTrades;
            set
            {
                _turnoutsAndTrades = value;
                NotifyOfPropertyChange(() => TurnoutsAndTrades);
                RefreshEventsFilter();
            }
        }

        public string Action
        {
            get => _action;
            set
            {
                _action = value;
                NotifyOfPropertyChange(() => Action);
            }
        }

        /// <summary>
        /// Yields "Save" only when a save runs and no download runs; every other state, including
        /// idle, yields "Download". Headings build their verbs from it: TrimEnd('e') turns "Save"
        /// into "Sav" and so "Saving", while "Download" stays unchanged and gives "Downloading".
        /// </summary>
        private string Operation()
        {
            if (InProgress)
            {
                return "Download";
            }

            if (SaveInProgress)
            {
                return "Save";
            }

            return "Download";
        }

        /// <summary>
        /// Built lazily from the default collection view of _turnoutsAndTrades. When the view is
        /// created, the current-item handler and TurnoutsAndTradesFilter are attached, so every
        /// view built here filters by the three selections. While no view comes back, the field
        /// stays null and the next read tries again.
        /// </summary>
        public ICollectionView TurnoutsAndTradesView
        {
            get
            {
                if (_turnoutsAndTradesView == null)
                {
                    _turnoutsAndTradesView = CollectionViewSource.GetDefaultView(_turnoutsAndTrades);

                    if (_turnoutsAndTradesView != null)
                    {
                        _turnoutsAndTradesView.CurrentChanged += TurnoutSelectionChanged;
                        _turnoutsAndTradesView.Filter = TurnoutsAndTradesFilter;
                        _turnoutsAndTradesView.Refresh();
                        NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                        NotifyOfPropertyChange(() => SelectedItemsText);
                        NotifyOfPropertyChange(() => SelectedCount);
                    }
                }

                return _turnoutsAndTradesView;
            }
        }

        /// <summary>
        /// Notifies SelectedItemsText so that its getter recounts the selection and refreshes the
        /// detail area, and then notifies the count.
        /// </summary>
        private void DoTurnoutSelectionChanged()
        {
            NotifyOfPropertyChange(() => SelectedItemsText);
            NotifyOfPropertyChange(() => SelectedCount);
        }
        private void TurnoutSelectionChanged(object sender, EventArgs e)
        {
            DoTurnoutSelectionChanged();
        }

        /// <summary>
        /// A row passes only if it matches every selection that is set: event type, go number and
        /// competition. A placeholder selection is not null, so it filters too. For example, with
        /// the Unknown event placeholder selected, only rows whose event override is Unknown pass.
        /// </summary>
        private bool TurnoutsAndTradesFilter(object sender)
        {
            bool result = true;
            var tae = sender as ListPlacementTradeListDisplayModel;

            if (SelectedEvent != null && SelectedEvent.SelectionItem != tae.EventTypeIdOverride)
            {
                result = false;
            }

            // GoNumber is nullable, so a row with no go number fails any selected go, including
            // the 0 placeholder.
            if (SelectedGo != null && SelectedGo.SelectionItem != tae.GoNumber)
            {
                result = false;
            }

            // Both sides are trimmed and compared without case, so a row with " Perf A " matches a
            // selected "perf a".
            if (SelectedCompetition != null && !StringUtil.SafeTrim(SelectedCompetition.SelectionItem).Equals(StringUtil.SafeTrim(tae.PerformanceDescription), StringComparison.InvariantCultureIgnoreCase))
            {
                result = false;
            }
            
            return result;
        }

        /// <summary>
        /// Resets the text filter to empty; the setter refreshes the view only when the stored
        /// value differs.
        /// </summary>
        public void SearchBtn()
        {
            Filter = string.Empty;
        }
        
        /// <summary>
        /// The current row in the grid. Setting it raises the selection notices so the count and
        /// the detail area follow.
        /// </summary>
        public ListPlacementTradeListDisplayModel SelectedTurnoutOrTrade
        {
            get => _selectedTurnoutOrTrade;
            set
            {
                _selectedTurnoutOrTrade = value;
                NotifyOfPropertyChange(() => SelectedTurnoutOrTrade);
                DoTurnoutSelectionChanged();
            }
        }

        public bool IsSelected => SelectedTurnoutOrTrade != null;

        public bool DownloadComplete
        {
            get => _downloadComplete;
            set
            {
                _downloadComplete = value;
                NotifyOfPropertyChange(() => DownloadComplete);
            }
        }

        /// <summary>
        /// NotInProgress and HasResults both derive from this flag, so they are notified along with
        /// it.
        /// </summary>
        public bool InProgress
        {
            get => _inProgress;
            set
            {
                _inProgress = value;
                NotifyOfPropertyChange(() => InProgress);
                NotifyOfPropertyChange(() => NotInProgress);
                NotifyOfPropertyChange(() => HasResults);
            }
        }

        /// <summary>
        /// Reads true only when the stored flag is set and neither a download nor a save is
        /// running. Results therefore hide while work runs, without the flag being cleared.
        /// </summary>
        public bool HasResults
        {
            get => (NotInProgress && _hasResults);
            set
            {
                _hasResults = value;
                NotifyOfPropertyChange(() => HasResults);
            }
        }

        /// <summary>
        /// Set from the filtered view's emptiness by the refresh methods and again at the end of a
        /// download.
        /// </summary>
        public bool HasListItems
        {
            get => _hasListItems;
            set
            {
                _hasListItems = value;
                NotifyOfPropertyChange(() => HasListItems);
            }
        }

        public string DetailedResults
        {
            get => _detailedResults;
            set
            {
                _detailedResults = value;
                NotifyOfPropertyChange(() => DetailedResults);
            }
        }

        public bool SaveInProgress
        {
            get => _saveInProgress;
            set
            {
                _saveInProgress = value;
                NotifyOfPropertyChange(() => SaveInProgress);
                NotifyOfPropertyChange(() => NotInProgress);
                NotifyOfPropertyChange(() => HasResults);
            }
        }

        /// <summary>
        /// False while either a download or a save runs.
        /// </summary>
        public bool NotInProgress => !InProgress && !SaveInProgress;

        public string SubTitle
        {
            get
            {
                return $"Trade List";
            }
        }
        public string Heading
        {
            get => _heading;
            set
            {
                _heading = value;
                NotifyOfPropertyChange(() => Heading);
            }
        }

        /// <summary>
        /// Holds the status text. The download writes it, the progress handlers replace or prepend
        /// to it, and the print and cancel paths append to it.
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
        }
        }

        public string DownloadButtonText => Operation();

        /// <summary>
        /// DownloadOptionsEnabled derives from the rodeo, so it is notified here too.
        /// </summary>
        public Rodeo SelectedRodeo
        {
            get => _selectedRodeo;
            set
            {
                _selectedRodeo = value;
                NotifyOfPropertyChange(() => SelectedRodeo);
                NotifyOfPropertyChange(() => DownloadOptionsEnabled);
            }
        }

        /// <summary>
        /// False when no rodeo is set or when the rodeo does not exist locally.
        /// </summary>
        public bool DownloadOptionsEnabled => SelectedRodeo?.ExistsLocally ?? false;

        public IPayoffCalculationService PayoffCalculationService
        {
            get => _payoffCalculationService;
            set => _payoffCalculationService = value;
        }
        #endregion

        /// <summary>
        /// Does its setup on the first call only; later calls return true at once. It builds the
        /// filter lists with their blank placeholder entries and then marks every event entry as
        /// selected.
        /// </summary>
        public async Task<bool> LoadInit()
        {
            if (!_loadedAlreadyFired)
            {
                _loadedAlreadyFired = true;

                GetEventConfigurationByRodeo();
                foreach (var evt in Events)
                {
                    evt.IsSelected = true;
                }
            }

            return true;
        }

        /// <summary>
        /// FillFilters(true, true, true, true) starts a new event list and adds a blank entry first
        /// to each list; with no rows loaded, each list holds only its placeholder. The fallback
        /// below picks the first event only when FillFilters left none selected.
        /// </summary>
        private void GetEventConfigurationByRodeo()
        {
            FillFilters(true, true, true, true);

            if (SelectedEvent == null)
            {
                if (Events?.Any() == true)
                {
                    SelectedEvent = Events.First();
                }
            }
        }

        /// <summary>
        /// The same texts are restored before each download by UpdateTurnoutAndTradesData.
        /// </summary>
        private void SetTitle()
        {
            Title = "Trade List";
            Heading = "Retrieve Trade List from Server";
            Action = "Retrieve List";
            Message = "Click the button to retrieve the Trade List from the server";
        }

        /// <summary>
        /// Prepares the screen for a new download. It makes sure a live token source exists, resets
        /// the title texts, drops loaded rows that belong to another rodeo, and clears the progress
        /// and result flags.
        /// </summary>
        public void UpdateTurnoutAndTradesData(bool refreshView)
        {
            // A missing or cancelled source is replaced, so a cancel from the last run does not
            // carry over into the next one.
            if ((_cts == null) || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
            }

            SetTitle();

            //Need to clear because the list cannot hold multiple rodeos.
            if (TurnoutsAndTrades?.Any(x => x.RodeoId != (ActiveRodeo?.ZensavanRodeoId ?? 0)) == true)
            {
                // For example, when the active rodeo's ZensavanRodeoId is 12, a single row with
                // RodeoId 9 clears every row; with no active rodeo, the rows are compared against
                // 0. Clear keeps the same collection, so the cached view stays valid, and the
                // filters are rebuilt with their placeholders.
                TurnoutsAndTrades.Clear();
                FillFilters(true, true, true, true);
                RefreshEventsFilter();
            }

            InProgress = false;
            DownloadComplete = false;
            HasResults = false;
        }

        /// <summary>
        /// Puts the newest step description above the earlier text, so the message reads newest
        /// first.
        /// </summary>
        public void GetDownloadProgress(ProgressSummary summary)
        {
            Message = summary.CurrentStepDescription + Environment.NewLine + Message;
        }

        /// <summary>
        /// Rebuilds the filter lists from the loaded rows. clearEvents starts a new event list.
        /// setEvent adds one entry for each distinct event type above zero. setGo rebuilds the gos
        /// from rows of the selected event. Competitions are always rebuilt, from rows that match
        /// the selected event and go. addPleaseSelect puts a blank entry first in each list it
        /// rebuilds. Backing fields are written directly so that no selection setter runs in the
        /// middle of the rebuild, and the change notices go out once at the end.
        /// </summary>
        private void FillFilters(bool clearEvents = false, bool setEvent = false, bool setGo = false, bool addPleaseSelect = false)
        {
            // Returns at once when a rebuild is already running, so a notice raised during a
            // rebuild cannot start a second one.
            if (doingFilterChange) { return; }
            doingFilterChange = true;
            bool initedEvtSelection = false;
            bool initedGoSelection = false;
            bool initedCompSelection = false;
            bool doRefreshEvents = false;

            // A new event list is also created when none exists yet, and it is flagged so that
            // Events is notified at the end.
            if (clearEvents || _events == null)
            {
                _events = new BindableCollection<SelectionModelBase<EventIds>>();
                doRefreshEvents = true;
            }
            
            // The blank event entry is added only to an empty list, so a list that already has
            // entries never gains a second blank.
            if (clearEvents || setEvent)
            {
                if (_events == null || !_events.Any())
                {
                    if (addPleaseSelect)
                    {
                        _events.Add(new SelectionModelBase<EventIds> { DisplayCode = "", DisplayText = "", IsEnabled = true, SelectionItem = EventIds.Unknown });
                    }
                    doRefreshEvents = true;
                }
            }

            if (setGo)
            {
                // The selected go is dropped along with the list, so the loop below sees no go
                // until it picks one.
                _gos = new BindableCollection<SelectionModelBase<int>>();
                _selectedGo = null;
                if (addPleaseSelect)
                {
                    _gos.Add(new SelectionModelBase<int> { DisplayCode = "", DisplayText = "", IsEnabled = true, SelectionItem = 0 });
                }
            }

            // The competition list is rebuilt on every call, so any change of event or go clears
            // the competition choice.
            _competitions = new BindableCollection<SelectionModelBase<string>>();
            _selectedCompetition = null;
            if (addPleaseSelect)
            {
                _competitions.Add(new SelectionModelBase<string> { DisplayCode = "", DisplayText = "", IsEnabled = true, SelectionItem = "" });
            }

            // One pass over the rows, where choices made early in the pass shape the later checks.
            // The first event added becomes the selected event, so only rows of that event add
            // gos. The first of those gos becomes the selected go, so only rows of that event and
            // go add competitions.
            if (TurnoutsAndTrades != null)
            {
                foreach (var t in TurnoutsAndTrades)
                {
                    // Events whose numeric value is 0 or below are never listed.
                    if (setEvent && (int)t.EventTypeIdOverride > 0)
                    {
                        // Events returns _events, so duplicates are checked against the list being
                        // built.
                        if (!Events.Any(x => x.SelectionItem == t.EventTypeIdOverride))
                        {
                            var evm = new SelectionModelBase<EventIds> { DisplayCode = t.EventTypeIdOverride.GetDescription(), DisplayText = t.EventName, IsEnabled = true, SelectionItem = t.EventTypeIdOverride };
                            _events.Add(evm);
                            if (!initedEvtSelection)
                            {
                                evm.IsSelected = true;
                                _selectedEvent = evm;
                                initedEvtSelection = true;
                            }
                        }
                    }

                    if (setGo && t.GoNumber > 0)
                    {
                        // When setEvent is false, this compares against the event already chosen,
                        // which is how picking an event narrows the gos.
                        if (!Gos.Any(x => x.SelectionItem == t.GoNumber) && t.EventTypeIdOverride == SelectedEvent?.SelectionItem)
                        {
                            var go = new SelectionModelBase<int> { DisplayCode = $"Go {t.GoNumber}", DisplayText = StringUtil.SafeTrim(t.GoRound), IsEnabled = true, SelectionItem = t.GoNumber.Value };
                            _gos.Add(go);
                            if (!initedGoSelection)
                            {
                                go.IsSelected = true;
                                _selectedGo = go;
                                initedGoSelection = true;
                            }
                        }
                    }

                    // Competitions are de-duplicated by trimmed, case-insensitive description, so
                    // " Perf A" and "perf a" give one entry.
                    if (!string.IsNullOrWhiteSpace(t.PerformanceDescription) && !Competitions.Any(x => StringUtil.SafeTrim(x.SelectionItem).Equals(StringUtil.SafeTrim(t.PerformanceDescription), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (t.EventTypeIdOverride == SelectedEvent?.SelectionItem && t.GoNumber == SelectedGo?.SelectionItem)
                        {
                            var comp = new SelectionModelBase<string> { DisplayCode = t.PerformanceDescription, DisplayText = t.PerformanceDescription, IsEnabled = true, SelectionItem = StringUtil.SafeTrim(t.PerformanceDescription) };
                            _competitions.Add(comp);
                            if (!initedCompSelection)
                            {
                                comp.IsSelected = true;
                                _selectedCompetition = comp;
                                initedCompSelection = true;
                            }
                        }
                    }
                }
            }

            // The events are notified when they were rebuilt or newly created, even if no
            // selection changed.
            if (setEvent || doRefreshEvents)
            {
                NotifyOfPropertyChange(() => Events);
                if (setEvent)
                {
                    if (_events.Any())
                    {
                        // Prefers the first real event over the blank entry. A list holding the
                        // blank entry and then one real event selects the real event; a list
                        // holding only the blank entry selects the blank entry.
                        _selectedEvent = _events.FirstOrDefault(x => x.SelectionItem != EventIds.Unknown) ?? _events.First();
                    }
                }
                NotifyOfPropertyChange(() => SelectedEvent);
            }

            if (setGo)
            {
                NotifyOfPropertyChange(() => Gos);
                if (Gos.Any())
                {
                    // Same rule for gos: the first entry with a go number other than 0 wins, and
                    // otherwise the first entry is used.
                    _selectedGo = Gos.FirstOrDefault(x => x.SelectionItem != 0) ?? Gos.First();
                }
                NotifyOfPropertyChange(() => SelectedGo);
            }
            
            NotifyOfPropertyChange(() => Competitions);
            if (Competitions.Any())
            {
                // The blank competition has an empty DisplayCode, so the first real competition is
                // chosen whenever one exists.
                _selectedCompetition = Competitions.FirstOrDefault(x => x.DisplayCode != "") ?? Competitions.First();
            }
            NotifyOfPropertyChange(() => SelectedCompetition);
            doingFilterChange = false;
        }

        /// <summary>
        /// Runs one download for the active rodeo and replaces the displayed rows with the result.
        /// The runner is called on a thread-pool task. A failure there, or an exception from
        /// Task.Run, marks the result failed and shows the message, and the display steps that
        /// follow still run to empty the filter lists and set the heading.
        /// </summary>
        public async Task DownloadTurnoutsAndTrades()
        {
            // Refuses a second run and appends a note such as "download already in progress,
            // please wait." to the message.
            if (InProgress)
            {
                Message += $"\r\n{Operation().ToLower()} already in progress, please wait.";
                return;
            }

            // Without a rodeo, the heading switches to an error and nothing else runs.
            if (SelectedRodeo == null)
            {
                Heading = "Error!";
                Message = $"Please select a valid rodeo before attempting to {Operation().ToLower()} the Trade List.";
                return;
            }

            Message = "";
            // With no save running, Operation() is "Download", so the heading reads "Downloading
            // Trade List".
            Heading = $"{Operation().TrimEnd('e')}ing Trade List";
            LoggerService.Instance.Log(LogLevel.Debug, LogTaskType.PlacementTradeList, $"Going to download the latest Trade List information for Rodeo #{ActiveRodeo?.Number ?? 0} - {ActiveRodeo?.Name ?? ""} ZENSAVAN ID {ActiveRodeo?.ZensavanRodeoId ?? 0}.", "PlacementTradeListView", string.Empty, null, rodeoId: RodeoId);

                // Empties the bound selection list before new rows arrive, and the detail area is
                // cleared just after.
                if (SelectedItems != null)
                {
                if (SelectedItems?.Count > 0)
                {
                    SelectedItems.Clear();
                }
            }

            UpdateSelectedItemArea(null);

            // Setting InProgress hides the results through HasResults and turns NotInProgress
            // false while the download runs.
            InProgress = true;
            DownloadComplete = false;
            // Starts marked as successful. The runner's result replaces it, and the catch below
            // marks it failed.
            var result = new DownloadRunnerResult { Success = true };
            try
            {
                // The token reaches Task.Run only. Cancelling before the task starts makes the
                // await throw, and the catch below reports that as a failure.
                await Task.Run(async () =>
                    {
                            // Asks for everything since DateTime.MinValue, using only the
                            // downloader types that GetDownloaders returns.
                            result = await DownloadRunner.RunAsync(ActiveRodeo.ZensavanRodeoId, DateTime.MinValue, GetDownloaders());
                            if (!result.Success)
                            {
                            LoggerService.Instance.Log(LogLevel.Debug, LogTaskType.PlacementTradeList, $"Error calling service for downloading Trade List: {StringUtil.SafeTrim(result.ErrorMessage)}", "PlacementTradeListView", string.Empty, null, rodeoId: RodeoId);
                            Message = result.ErrorMessage;
                        }
                    }, _cts.Token);
                }
                catch (Exception e)
                {
                result.Success = false;
                // Shows the exception text with its inner exception text on the next line, or an
                // empty second line when there is none.
                Message = $"{e.Message}\r\n{e.InnerException?.Message ?? ""}";
                LoggerService.Instance.Log(LogLevel.Error, e, $"Error calling service for downloading Trade List: {StringUtil.SafeTrim(e.Message)}\r\n{(e.InnerException?.Message ?? "")}", rodeoId: RodeoId);
                }

                    Heading = $"Download step complete, updating Log entries and Screen Display...";

            // Clears any progress text on success, so that the count message below stands alone.
            if (result.Success)
            {
                Message = string.Empty;
            }
            // Replacing the three filter lists through their setters empties them and refreshes
            // the view and the selection text. Old choices therefore vanish even when the download
            // failed.
            Events = new BindableCollection<SelectionModelBase<EventIds>>();
            Gos = new BindableCollection<SelectionModelBase<int>>();
            Competitions = new BindableCollection<SelectionModelBase<string>>();

            var downloadCount = 0;
            try
            {
                if (result.Success)
                    {
                        DownloadComplete = true;
                        // Reads the first result set's data as a list of PlacementTradeListModel;
                        // data of any other type, or null data, gives an empty list.
                        var turnoutsAndTrades = result.ResultSet?.FirstOrDefault().DownloadData as List<PlacementTradeListModel> ?? new List<PlacementTradeListModel>();
                        // downloadCount is the number of trades in the first downloaded model. For
                        // example, models holding 5 and 3 trades give 5.
                        downloadCount = turnoutsAndTrades?.FirstOrDefault()?.Trades?.Count() ?? 0;
                    Message =  downloadCount > 0 ? $"Downloaded {downloadCount} entries" : "No Trade List entries downloaded";

                    // Dictionary.Add throws if two local events map to the same ZensavanEventIds. That
                    // exception is caught below and shown in the heading.
                    var eventCodes = new Dictionary<ZensavanEventIds, string>();
                    foreach (var dbe in EventService.GetList())
                    {
                        eventCodes.Add(dbe.EventId.ToZensavanEventId(), dbe.EventId.GetEventCode());
                    }

                    //Convert the downloaded selection to our display model...
                    var turnoutsAndTradesEntries = new List<ListPlacementTradeListDisplayModel>();
                    // Every trade of every downloaded model becomes one display row.
                    if (turnoutsAndTrades != null && turnoutsAndTrades.Any())
                    {
                        foreach (var ae in turnoutsAndTrades)
                        {
                            foreach (var egs in ae.Trades)
                            {
                                var tatdm = new ListPlacementTradeListDisplayModel(egs);
                                turnoutsAndTradesEntries.Add(tatdm);
                            }
                        }
                    }

                    // Rows sort by event sort value, then by start date with a missing date first,
                    // then by go with a missing go counted as 0, then by position, then by event
                    // type id. Printing starts a new group whenever the event, competition or go
                    // differs from the previous row, so this order decides how many groups are
                    // printed.
                    turnoutsAndTradesEntries = turnoutsAndTradesEntries.OrderBy(x => x.EventIdSortValue)
                                                             .ThenBy(x => x.PerformanceStartDate ?? DateTime.MinValue)
                                                             .ThenBy(x => x.GoNumber ?? 0)
                                                             .ThenBy(x => x.Position)
                                                             .ThenBy(x => (int)x.EventTypeId)
                                                             .ToList();

                        TurnoutsAndTrades = new ObservableCollection<ListPlacementTradeListDisplayModel>(turnoutsAndTradesEntries);
                    // No placeholders here. The first event found, its first go and the first
                    // matching competition become the selections, so the view opens narrowed to
                    // that one group.
                    FillFilters(false, true, true, false);

                    //Refresh Display Lists
                            _turnoutsAndTradesView = null;
                            // The cached view was cleared just above, so this read builds a new
                            // view over the new collection and attaches the filter and selection
                            // handler again.
                            if (TurnoutsAndTradesView != null)
                            {
                                TurnoutsAndTradesView.Refresh();
                                NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                            }
                        NotifyOfPropertyChange(() => SelectedItemsText);
                    }

                InProgress = false;
                // True only when the download succeeded and at least one row passes the current
                // filter; HasResults takes the same value.
                HasListItems = result.Success && _turnoutsAndTradesView?.IsEmpty == false;
                HasResults = HasListItems;

                    // InProgress is already false, so this reads "Download Complete" or "Download
                    // not successful" unless a save is running.
                    Heading = result.Success ? $"{Operation()} Complete" : $"{Operation()} not successful";
                if (result.Success && downloadCount > 0)
                {
                    // Replaces the earlier count message with the final wording once rows were
                    // counted.
                    Message = $"Downloaded {downloadCount} Trade List entries";
                    LoggerService.Instance.Log(LogLevel.Debug, LogTaskType.PlacementTradeList, $"Showing Secretary Trade List.  {downloadCount} entries from server.", "PlacementTradeListView", string.Empty, null, rodeoId: RodeoId);
                }
            }
            catch (Exception e)
            {
                // Display-step errors go into the heading, and the message keeps whatever it held
                // before.
                Heading = $"Error: {e.Message}";
                LoggerService.Instance.Log(LogLevel.Error, e, $"Error calling service or displaying results for downloading new Trade List: {StringUtil.SafeTrim(e.Message)}\r\n{(e.InnerException?.Message ?? "")}", rodeoId: RodeoId);
            }

            // Clears the flag again in case the block above threw before reaching its own reset.
            InProgress = false;
        }

        /// <summary>
        /// One downloader type, the partial placement trade list, is requested per run.
        /// </summary>
        private List<DownloadType> GetDownloaders()
        {
            return new List<DownloadType>
            {
                DownloadType.PartialPlacementTradeList
            };
        }

        private IDownloadRunner DownloadRunner { get; set; }

        /// <summary>
        /// Cancels the current token source and notes the attempt in the message; with no source
        /// yet it does nothing. UpdateTurnoutAndTradesData replaces a cancelled source before the
        /// next run.
        /// </summary>
        public void CancelDownload()
        {
            if (_cts != null)
            {
                Message += Environment.NewLine + $"Attempting to cancel Trade List {Operation().ToLower()}.";
                _cts.Cancel();
            }
        }

        private void RedirectToContestantList()
        {
            GoHome();
        }

        /// <summary>
        /// Opens a scrollable dialog at least 750 wide and 520 high, showing "No Results to Show"
        /// when DetailedResults is blank.
        /// </summary>
        public void ShowMessages()
        {
            var scrollable = true;
            var minimunHeight = 520;
            var minimunWidth = 750;
            ShowMessage("Processing Results",
                                       String.IsNullOrWhiteSpace(DetailedResults) ? "No Results to Show" : $"{StringUtil.SafeTrim(DetailedResults)}",
                                       scrollable,
                                       minimunWidth,
                                       minimunHeight);
        }
        
        public void Done()
        {
            RedirectToContestantList();
        }

        /// <summary>
        /// Adds one cell holding a single paragraph to the row. A font size is set only when one is
        /// given, bold wraps the text in a Bold inline, and a span of 0 or less keeps the cell's
        /// default span of one column.
        /// </summary>
        private void AddContentColCell(TableRow contentTableRow, string colContent, double? overrideFontSize = null, bool doBold = false, int overrideColSpan = 0)
        {
            var contestantPara = new Paragraph();
            if (overrideFontSize != null)
            {
                contestantPara.FontSize = overrideFontSize.Value;
            }

            if (doBold)
            {
                var contestantBold = new System.Windows.Documents.Bold();
                contestantBold.Inlines.Add(colContent);
                contestantPara.Inlines.Add(contestantBold);
            }
            else
            {
                contestantPara.Inlines.Add(colContent);
            }

            var contestantCell = new TableCell();
            contestantCell.Blocks.Add(contestantPara);
            if (overrideColSpan > 0)
            {
                contestantCell.ColumnSpan = overrideColSpan;
            }
            contentTableRow.Cells.Add(contestantCell);

        }
        /// <summary>
        /// Adds one cell holding two paragraphs, with the second at a fixed line height of 15; the
        /// font size and bold apply to both lines. doAddLineBreak adds a line break after the
        /// second line, which leaves a blank line at the bottom of the cell. Empty second-line text
        /// still creates the paragraph, so every data cell keeps the same two-line layout.
        /// </summary>
        private void Add2RowContentColCell(TableRow contentTableRow, string colContent, string line2Content, bool doBold, bool doAddLineBreak = true, double? overrideFontSize = null, int overrideColSpan = 0)
        {
            var lineHeight = 15;
            var contestantPara = new Paragraph();
            if (overrideFontSize != null)
            {
                contestantPara.FontSize = overrideFontSize.Value;
            }

            if (doBold)
            {
                var contestantBold = new System.Windows.Documents.Bold();
                contestantBold.Inlines.Add(colContent);
                contestantPara.Inlines.Add(contestantBold);
            }
            else
            {
                contestantPara.Inlines.Add(colContent);
            }

            var contestant2Para = new Paragraph
            {
                LineHeight = lineHeight
            };
            if (overrideFontSize != null)
            {
                contestant2Para.FontSize = overrideFontSize.Value;
            }
            if (doBold)
            {
                var contestant2Bold = new System.Windows.Documents.Bold();
                contestant2Bold.Inlines.Add(line2Content);
                contestant2Para.Inlines.Add(contestant2Bold);
                if (doAddLineBreak)
                {
                    contestant2Para.Inlines.Add(new LineBreak());
                }
            }
            else
            {
                contestant2Para.Inlines.Add(line2Content);
                if (doAddLineBreak)
                {
                    contestant2Para.Inlines.Add(new LineBreak());
                }
            }

            var contestantCell = new TableCell();
            if (overrideColSpan > 0)
            {
                contestantCell.ColumnSpan = overrideColSpan;
            }
            contestantCell.Blocks.Add(contestantPara);
            contestantCell.Blocks.Add(contestant2Para);
            contentTableRow.Cells.Add(contestantCell);
        }

        /// <summary>
        /// Prints only the rows that the filtered view currently shows, in the view's order.
        /// </summary>
        public async Task PrintList()
        {
            await PrintListWithOptions(false);
        }
        /// <summary>
        /// Prints every loaded row, regardless of the event, go and competition selections.
        /// </summary>
        public async Task PrintAllList()
        {
            await PrintListWithOptions(true);
        }

        /// <summary>
        /// Clears the heading and message, then refuses to print while a download or save runs or
        /// no rodeo is set. Otherwise it builds and prints the document. Any exception while
        /// building or printing is shown in the heading and message and is logged.
        /// </summary>
        public async Task PrintListWithOptions(bool printAll)
        {
            Heading = "";
            Message = "";

            if (InProgress)
            {
                Message += $"\r\n{Operation().ToLower()} already in progress, please wait.";
                return;
            }

            if (SaveInProgress)
            {
                Message += $"\r\nThere is already a Save in progress, please wait.";
                return;
            }

            if (SelectedRodeo == null)
            {
                Heading = "Error!";
                Message = $"Please select a valid rodeo before attempting to print the Trade List.";
                return;
            }

            try
            {
                // The dialog is never shown; PrintDocument below sends the document straight to
                // the dialog's print queue.
                var pd = new System.Windows.Controls.PrintDialog();
                var tableTRGroup = new TableRowGroup();

                //Header
                var headerTableRow = new TableRow();
                // A header table with two star columns: 70 and 30 give the title about 70% of the
                // width and the timestamp about 30%.
                var outputTable = new Table()
                {
                    Columns =
                                    {
                                        //This is needed to tell the RowGroup how many Columns there will be
                                        //The column VALUES are overwritten later on
                                        new TableColumn {Width = new GridLength(70, GridUnitType.Star)},   //Left Col
                                        new TableColumn {Width = new GridLength(30, GridUnitType.Star)},   //Right Col
                                    },
                };
                AddContentColCell(headerTableRow, $"Trade List - {GetDefaultRodeoTitle()}", doBold: true, overrideColSpan: 0);
                // The print time uses a 12-hour clock with an AM/PM marker and is set at font size
                // 14.
                AddContentColCell(headerTableRow, $"Printed: {DateTime.Now:M/dd/yy hh:mm:ss tt}", 14, overrideColSpan: 0);

                tableTRGroup.Rows.Add(headerTableRow);

                outputTable.RowGroups.Add(tableTRGroup);

                var rootDocument = new FlowDocument(outputTable);
                rootDocument.Name= "TurnoutList";
                // A very large ColumnWidth stops the paginator from splitting each page into
                // several text columns.
                rootDocument.ColumnWidth = 999999;
                var printTable = new Table();
                // Each tuple holds header line one, header line two and a star width. The widths
                // 7, 25, 15, 15 and 20 total 82, so Pos gets about 8.5% of the page and Name about
                // 30%.
                var tableColValues = new List<Tuple<string, string, int>>
                {
                    new Tuple<string, string, int>($"Pos", "", 7),
                    new Tuple<string, string, int>($"Name", "", 25),
                    new Tuple<string, string, int>($"City, State", "Cell", 15),
                    new Tuple<string, string, int>($"Buddies", "", 15),
                    new Tuple<string, string, int>($"Turnout", "Stock Name", 20),
                };
                var addedRow = false;
                // The -1 start value forces a group header before the first row.
                var currentEvt = -1;
                var currentCompetition = "";
                var currentGoRound = "";

                List<ListPlacementTradeListDisplayModel> printList = null;
                if (printAll)
                {
                    printList = _turnoutsAndTrades?.Select(x => x).ToList() ?? new List<ListPlacementTradeListDisplayModel>();
                }
                else
                {
                    printList = new List<ListPlacementTradeListDisplayModel>();
                    // Enumerating the view yields only the rows that pass TurnoutsAndTradesFilter,
                    // in the view's order.
                    foreach (var aitm in _turnoutsAndTradesView)
                    {
                        printList.Add((ListPlacementTradeListDisplayModel)aitm);
                    }
                }
                var printTableTRGroup = new TableRowGroup();
                foreach (var aitem in printList)
                {
                    // A new group starts whenever the event, competition or go round differs from
                    // the previous row. For example, rows A and B in one go followed by C in
                    // another print as: header, A, B, blank row, header, C.
                    if (currentEvt == -1 || (addedRow && (((int)aitem.EventTypeIdOverride != currentEvt) || (currentCompetition != aitem.PerformanceDescription) || (currentGoRound != aitem.GoRound))))
                    {
                        // The blank separator row has one empty cell per column, five in all.
                        if (addedRow)
                        {
                            var endEvtTableRow = new TableRow();
                            foreach (var pc in tableColValues)
                            {
                                AddContentColCell(endEvtTableRow, "");
                            }
                            printTableTRGroup.Rows.Add(endEvtTableRow);
                        }

                        var groupHeaderTableRow = new TableRow();
                        // The group header spans 2 plus 2 plus 1 columns, which fills all five
                        // columns of the table.
                        AddContentColCell(groupHeaderTableRow, $"{aitem.EventName}", doBold: true, overrideColSpan: 2);
                        Add2RowContentColCell(groupHeaderTableRow, $"{aitem.PerformanceDescription}", $"{aitem.PerformanceStartDateStr}", doBold: true, overrideColSpan: 2);
                        AddContentColCell(groupHeaderTableRow, $"{aitem.GoRound}", doBold: true, overrideColSpan: 1);
                        printTableTRGroup.Rows.Add(groupHeaderTableRow);

                        var spaceTableRow = new TableRow();
                        AddContentColCell(spaceTableRow, "", overrideColSpan: tableColValues.Count);
                        printTableTRGroup.Rows.Add(spaceTableRow);

                        var colHeaderTableRow = new TableRow();
                        foreach (var col in tableColValues)
                        {
                            // Columns are added only while the first group header is built; later
                            // headers reuse them.
                            if (printTable.Columns.Count < tableColValues.Count)
                            {
                                printTable.Columns.Add(new TableColumn { Width = new GridLength((double)col.Item3, GridUnitType.Star) });
                            }
                            Add2RowContentColCell(colHeaderTableRow, col.Item1, col.Item2, doBold: true);
                        }
                        printTableTRGroup.Rows.Add(colHeaderTableRow);
                    }

                    // Each data row has five two-line cells; city and cell phone, and turnout and
                    // stock name, share a cell, and the last cell uses font size 14.
                    var rowTableRow = new TableRow();
                    Add2RowContentColCell(rowTableRow, $"{aitem.Position}", "", false);
                    Add2RowContentColCell(rowTableRow, $"{StringUtil.SafeTrim(aitem.PersonName)}", "", false);
                    Add2RowContentColCell(rowTableRow, $"{StringUtil.SafeTrim(aitem.CityState)}", $"{aitem.FormattedCell}", false);
                    Add2RowContentColCell(rowTableRow, $"{StringUtil.SafeTrim(aitem.BuddyGroupNumber)}", "", false);
                    Add2RowContentColCell(rowTableRow, $"{StringUtil.SafeTrim(aitem.TurnoutDescription)}", $"{StringUtil.SafeTrim(aitem.StockName)}", false, doAddLineBreak: true, overrideFontSize: 14);
                    printTableTRGroup.Rows.Add(rowTableRow);

                    addedRow = true;
                    currentEvt = (int)aitem.EventTypeIdOverride;
                    currentCompetition = aitem.PerformanceDescription;
                    currentGoRound = aitem.GoRound;
                }

                // When there are no rows, a note is appended and nothing is sent to the printer.
                if (!addedRow)
                {
                    Message += $"\r\nThere is nothing in the list to print.";
                    return;
                }

                printTable.RowGroups.Add(printTableTRGroup);
                rootDocument.Blocks.Add(printTable);
                // FlowDocument implements IDocumentPaginatorSource, so its paginator splits the
                // tables into pages for PrintDocument.
                var idocument = (IDocumentPaginatorSource)rootDocument;
                pd.PrintDocument(idocument.DocumentPaginator, "Trade List");
            }
            catch (Exception ex)
            {
                Heading = "Error!";
                Message = $"{ex.Message}\r\n{(ex.InnerException?.Message ?? "")}";
                LoggerService.Instance.Log(LogLevel.Error, ex, $"Exception encountered printing Trade List: {StringUtil.SafeTrim(ex.Message)}\r\n{(ex.InnerException?.Message ?? "")}", $"{StringUtil.SafeTrim(ex.Message)}\r\n{(ex.InnerException?.Message ?? "")}", rodeoId: RodeoId);
            }
        }
    }

}
