/*
 * Drives the draw maintenance screen, where stock is matched to drawn event entries and extra
 * rides (rerides) of the competition events chosen in a shared selection view model. LoadData
 * pulls entries, rerides, contestant events and stock through the injected services. It folds them
 * into DrawMaintenanceItemModel rows and refills the lower stock list. The user picks a draw row
 * (SelectedStockDraw) and a stock (SelectedStock, found by brand or tag number), then AssignStock,
 * AddStock or ClearStock write the change back and move the selection to the next open row. The
 * StockBrand, ContractorInitials and TagNumber inputs mirror whichever selection changed last, and
 * the Can* properties read that shared state.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using System.Data.Entity;
using FocusManager = Jalranor.SecretarySystem.Client.Helpers.FocusManager;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Screen view model that also handles EventCompetitionChangedEvent, so a new event,
    /// competition or go picked elsewhere reloads this screen's rows through Handle.
    /// </summary>
    public class DrawMaintenanceViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        public DrawMaintenanceViewModel(
            IEventEntryService eventEntryService,
            IRerideService rerideService,
            IRideResultService rideResultService,
            IExhibitEntryService exhibitService,
            IWindowManager windowManager,
            IContestantEventService contestantEventService,
            ICompetitionEventService competitionEventService,
            IDrawMaintenanceService drawMaintenanceService,
            IStockService stockService,
            IEventConfigurationService configService,
            IDayMoneyCalculationService dayMoneyService,
            IPayoffCalculationService payoffCalcService,
            IStandingsService standingsService)
        {
            // Each service is stored in a private property; the selection view model is resolved
            // from the container rather than injected, so this screen reads whatever selection the
            // container hands out.
            Title = "Draw Maintenance";
            EventEntryService = eventEntryService;
            RerideService = rerideService;
            RideResultService = rideResultService;
            ExhibitService = exhibitService;
            ConEventService = contestantEventService;
            WindowManager = windowManager;
            CompetitionEventService = competitionEventService;
            DrawMaintenanceService = drawMaintenanceService;
            StockService = stockService;
            PayoffCalculationService = payoffCalcService;
            EventConfigurationService = configService;
            DayMoneyCalculationService = dayMoneyService;
            StandingsService = standingsService;
            // Subscribing here lets the screen receive aggregator events before its first
            // activation; OnActivate subscribes again and OnDeactivate removes the subscription.
            EventAggregator.Subscribe(this);
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();            
        }

        #region Services
        private IEventEntryService EventEntryService { get; set; }
        private IRideResultService RideResultService { get; set; }
        private IRerideService RerideService { get; set; }
        private IExhibitEntryService ExhibitService { get; set; }
        private IContestantEventService ConEventService { get; set; }
        private ICompetitionEventService CompetitionEventService { get; set; }
        private IDrawMaintenanceService DrawMaintenanceService { get; }
        private IStockService StockService { get; }
        private IPayoffCalculationService PayoffCalculationService { get; set; }
        private IEventConfigurationService EventConfigurationService { get; set; }
        private IDayMoneyCalculationService DayMoneyCalculationService { get; set; }
        private IStandingsService StandingsService { get; set; }

        private IWindowManager WindowManager { get; set; }
        #endregion
                
        #region General
        /// <summary>
        /// Event ids of the selected rodeo event's configurations; an empty list, never null, when
        /// nothing is selected, so Contains checks in AssignStock need no null guard.
        /// </summary>
        public List<EventIds> SelectedEventIds => EventCompetitionSelection?.SelectedRodeoEvent?.Events?.Select(x => x.EventId).ToList() ?? new List<EventIds>();
        /// <summary>
        /// Holds at most one go number: the selected go when it is above zero, otherwise an empty
        /// list.
        /// </summary>
        public List<int> SelectedGos => (EventCompetitionSelection != null && EventCompetitionSelection.SelectedGo > 0) ? new List<int> { EventCompetitionSelection.SelectedGo } : new List<int>();
        public List<EventConfiguration> SelectedEventConfigurations => EventCompetitionSelection?.SelectedRodeoEvent?.Events ?? new List<EventConfiguration>();
        /// <summary>
        /// Null, not empty, when the selection view model or its competition events are missing;
        /// AssignStock calls Any on it directly, so it assumes a selection exists there.
        /// </summary>
        public List<Competition> SelectedCompetitions => EventCompetitionSelection?.AllSelectedCompetitionEvents?.Select(x => x.Competition).ToList();
        public List<CompetitionEvent> SelectedCompetitionEvents => EventCompetitionSelection?.AllSelectedCompetitionEvents;
        /// <summary>
        /// Null when no competition event is selected, for example after a rodeo change; LoadData
        /// checks for null before asking for the flow entry count.
        /// </summary>
        public List<int> SelectedCompetitionEventIds => SelectedCompetitionEvents != null && SelectedCompetitionEvents.Any()
                ? SelectedCompetitionEvents.Select(x => x.CompetitionEventId).ToList() : null;

        public IViewAware ParentScreen => this;

        /// <summary>
        /// Names the input that receives focus: the tag number box when UseTagNumber is set,
        /// otherwise the brand text box named "StockBrandTxt".
        /// </summary>
        public string ElementNameToFocus => SelectedEventIds?.Any() ?? false
                ? UseTagNumber ? nameof(TagNumber) : "StockBrandTxt"
                : UseTagNumber ? nameof(TagNumber) : "StockBrandTxt";

        private bool _isLoading;
        /// <summary>
        /// Set true at the start of LoadData and false at its end; the view can bind a busy
        /// indicator to it.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(("IsLoading"));
            }
        }
        public string EditTitle => "Add Stock";

        private bool _isTimedEvent;
        /// <summary>
        /// Besides its own value, the setter switches the grid column caption to "Tag" for timed
        /// events and "Brand" otherwise, and raises IsScoredEvent, which is derived from this flag.
        /// </summary>
        public bool IsTimedEvent
        {
            get { return _isTimedEvent; }
            set
            {
                _isTimedEvent = value;
                TagColumnName = _isTimedEvent ? "Tag" : "Brand";
                NotifyOfPropertyChange(nameof(IsTimedEvent));
                NotifyOfPropertyChange(() => IsScoredEvent);
                NotifyOfPropertyChange(() => TagColumnName);
            }
        }

        public bool IsScoredEvent => !IsTimedEvent;

        private string _tagColumnName;
        public string TagColumnName
        {
            get { return _tagColumnName; }
            set 
            { 
                _tagColumnName = value;
                NotifyOfPropertyChange(nameof(TagColumnName));
            }
        }


        private int _entriesToCreate;

        /// <summary>
        /// Number of blank entries CreateEntries will add; LoadData fills it from the competition
        /// flow only when the draw has no rows.
        /// </summary>
        public int EntriesToCreate
        {
            get { return _entriesToCreate; }
            set
            {
                _entriesToCreate = value;
                NotifyOfPropertyChange("EntriesToCreate");
            }
        }

        /// <summary>
        /// Reride records created by ModifyRerides for the temporary reride row; they are saved and
        /// cleared once a stock is chosen for that row.
        /// </summary>
        private List<RerideEntry> ReridesPlaceholder { get; set; }
        
        #endregion

        #region Draw Tab
        private BindableCollection<DrawMaintenanceItemModel> _itemModels;

        /// <summary>
        /// Rows of the draw grid: one per contestant, team or blank position, plus one per reride;
        /// created on first read so callers never see null.
        /// </summary>
        public BindableCollection<DrawMaintenanceItemModel> ItemModels
        {
            get { return _itemModels ?? (_itemModels = new BindableCollection<DrawMaintenanceItemModel>()); }
            set
            {
                _itemModels = value;
                NotifyOfPropertyChange(nameof(ItemModels));
                NotifyOfPropertyChange(() => HasNoEntries);
            }
        }

        /// <summary>
        /// Raised from the ItemModels setter and at the end of FillItemModels, because Clear and
        /// Add on the collection alone do not refresh it.
        /// </summary>
        public bool HasNoEntries => ItemModels == null || ItemModels.Count == 0;

        /// <summary>
        /// Holds a key value; no method shown reads or writes it.
        /// </summary>
        private Key ActiveKey { get; set; }

        private DrawMaintenanceItemModel _selectedStockDraw;
        /// <summary>
        /// The draw row the user is on. The setter copies the row's brand, contractor initials and
        /// tag number into the backing fields directly, so the input boxes show the row's current
        /// stock, then raises every dependent property once.
        /// </summary>
        public DrawMaintenanceItemModel SelectedStockDraw
        {
            get { return _selectedStockDraw; }
            set
            {
                _selectedStockDraw = value;
                // SafeTrim is used on both strings, so a null row brand becomes empty text; a null
                // row yields empty strings and a null tag.
                _stockBrand = _selectedStockDraw != null ? _selectedStockDraw.StockBrand.SafeTrim() : string.Empty;
                _contractorInitials = _selectedStockDraw != null ? _selectedStockDraw.ContractorInitials.SafeTrim() : string.Empty;
                _tagNumber = _selectedStockDraw?.TagNumber ?? 0;
                NotifyOfPropertyChange("SelectedStockDraw");
                NotifyOfPropertyChange(() => CanClearStock);
                NotifyOfPropertyChange(() => CanAssignStock);
                NotifyOfPropertyChange(() => CanAddStock);
                NotifyOfPropertyChange(() => StockIsDefault);
                NotifyOfPropertyChange(() => NotStockIsDefault);
                NotifyOfPropertyChange(() => StockBrand);
                NotifyOfPropertyChange(() => ContractorInitials);
                NotifyOfPropertyChange(() => ElementNameToFocus);
                NotifyOfPropertyChange(() => TagNumber);
            }
        }

        /// <summary>
        /// Copies the chosen stock into the input fields only when it has both a brand and
        /// contractor initials; any other stock, or none, empties all three fields. A tag number of
        /// 0 is shown as an empty box, so 0 means no tag.
        /// </summary>
        private void UpdateStockData()
        {
            if (_selectedStock != null
                && !string.IsNullOrEmpty(_selectedStock.StockBrand)
                && !string.IsNullOrEmpty(_selectedStock.ContractorInitials))
            {
                StockBrand = _selectedStock.StockBrand;
                ContractorInitials = _selectedStock.ContractorInitials;
                if (_selectedStock.TagNumber == 0)
                    TagNumber = null;
                else
                    TagNumber = _selectedStock.TagNumber;
            }
            else
            {
                ContractorInitials = string.Empty;
                StockBrand = string.Empty;
                TagNumber = null;
            }
        }
        private BindableCollection<DrawMaintenanceItemModel> _stockList;
        /// <summary>
        /// The lower grid of stock that can be assigned; rebuilt wholesale by BuildStockList, and
        /// used by brand and tag lookups and the Can* properties.
        /// </summary>
        public BindableCollection<DrawMaintenanceItemModel> StockList
        {
            get
            {
                return _stockList == null ? _stockList = new BindableCollection<DrawMaintenanceItemModel>() : _stockList;
            }
            set
            {
                _stockList = value;
                NotifyOfPropertyChange(() => StockList);
            }
        }

        /// <summary>
        /// The stock that was selected before the latest SelectedStock change;
        /// StockSelectionChanged restores it when the duplicate brand dialog is dismissed.
        /// </summary>
        public DrawMaintenanceItemModel PreviousStock { get; set; }

        private int? _selectedStockIndex;
        public int? SelectedStockIndex
        {
            get => _selectedStockIndex;
            set
            {
                this._selectedStockIndex = value;
                NotifyOfPropertyChange(nameof(this.SelectedStockIndex));                
            }
        }
        private DrawMaintenanceItemModel _selectedStock;
        /// <summary>
        /// Every assignment first saves the old value into PreviousStock, then refreshes the input
        /// fields through UpdateStockData, so setting null also empties brand, initials and tag.
        /// </summary>
        public DrawMaintenanceItemModel SelectedStock
        {
            get { return _selectedStock; }
            set 
            {
                PreviousStock = _selectedStock;
                _selectedStock = value;
                UpdateStockData();
                NotifyOfPropertyChange("SelectedStock");
                NotifyOfPropertyChange(() => ContractorInitials);
                NotifyOfPropertyChange(() => CanAssignStock);
                NotifyOfPropertyChange(() => CanAddStock);
                NotifyOfPropertyChange(() => CanClearStock);
                NotifyOfPropertyChange(() => StockIsDefault);
                NotifyOfPropertyChange(() => NotStockIsDefault);
            }
        }

        private string _stockBrand;
        /// <summary>
        /// Only an actual change raises notifications, which keeps the brand-based Can* properties
        /// from being recomputed when the same text is set again.
        /// </summary>
        public string StockBrand
        {
            get { return _stockBrand; }
            set 
            {
                if(_stockBrand!=value)
                {
                    _stockBrand = value;
                    NotifyOfPropertyChange("StockBrand");
                    NotifyOfPropertyChange(() => CanAssignStock);
                    NotifyOfPropertyChange(() => CanClearStock);
                    NotifyOfPropertyChange(() => CanAddStock);
                }            
            }
        }

        private string _contractorInitials;
        public string ContractorInitials
        {
            get { return _contractorInitials; }
            set 
            { 
                _contractorInitials = value;
                NotifyOfPropertyChange("ContractorInitials");
            }
        }

        private string _addButtonText;
        public string AddButtonText
        {
            get { return _addButtonText; }
            set 
            { 
                _addButtonText = value;
                NotifyOfPropertyChange(("AddButtonText"));
            }
        }

        public BindableCollection<EventEntry> EventEntries { get; set; }

        public BindableCollection<RerideEntry> RerideEntries { get; set; }

        private bool _showAllStock;
        /// <summary>
        /// Switching this immediately rebuilds the stock list, so BuildStockList runs even before
        /// data is loaded and needs a selected competition with a start date.
        /// </summary>
        public bool ShowAllStock
        {
            get { return _showAllStock; }
            set 
            { 
                _showAllStock = value;
                NotifyOfPropertyChange(() => ShowAllStock);
                BuildStockList();
            }
        }

        #endregion

        #region Tabs

        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        /// <summary>
        /// Replacing the selection view model raises every Selected* property because they all read
        /// through it.
        /// </summary>
        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get { return _eventCompetitionSelection; }
            set 
            { 
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(() => EventCompetitionSelection);
                NotifyOfPropertyChange(() => SelectedEventIds);
                NotifyOfPropertyChange(() => SelectedGos);
                NotifyOfPropertyChange(() => SelectedCompetitions);
                NotifyOfPropertyChange(() => SelectedCompetitionEvents);
                NotifyOfPropertyChange(() => SelectedEventConfigurations);
                NotifyOfPropertyChange(() => SelectedCompetitionEventIds);
            }
        }

        #endregion

        #region Numeric Tags

        private bool _useTagNumber;
        /// <summary>
        /// When true, stock is looked up by numeric tag instead of brand; LoadData sets it from the
        /// active rodeo's setting, and only for events that are not timed.
        /// </summary>
        public bool UseTagNumber
        {
            get => _useTagNumber;
            set
            {
                _useTagNumber = value;
                NotifyOfPropertyChange(nameof(UseTagNumber));
            }
        }


        private int? _tagNumber;
        /// <summary>
        /// Nullable so an empty tag box is distinct from a number; every change re-evaluates the
        /// three Can* button properties.
        /// </summary>
        public int? TagNumber
        {
            get { return _tagNumber; }
            set
            {              
                _tagNumber = value;
                NotifyOfPropertyChange(nameof(TagNumber));
                NotifyOfPropertyChange((() => CanAssignStock));
                NotifyOfPropertyChange((() => CanClearStock));
                NotifyOfPropertyChange((() => CanAddStock));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Default reload used by activation, turnout and reride removal: it selects the first row
        /// that still needs stock.
        /// </summary>
        public Task LoadData()
        {
            return LoadData(setFocusToFirstRow: true);
        }

        /// <summary>
        /// Clears rows, stock and selection, then rebuilds everything for the current selection.
        /// Rows come from entries sorted by section, followed by rerides; stock is fetched once and
        /// shared by all entry rows. Afterwards it picks the focused row, sets focus to the tag or
        /// brand box, and computes EntriesToCreate when the draw is empty.
        /// </summary>
        public async Task LoadData(bool setFocusToFirstRow, bool setFocusToLastRow = false)
        {
            IsLoading = true;
            ItemModels.Clear();
            StockList.Clear();
            // Passing null also clears SelectedStock and the three input fields, so no stale stock
            // from the previous selection can be assigned.
            SetSelectedItem(null);

            if (EventCompetitionSelection != null && EventCompetitionSelection.SelectedCompetition != null)
            {
                var evententries = await EventEntryService.GetByCompetitionEvent(EventCompetitionSelection.AllSelectedCompetitionEvents);
                // Rerides are requested only for the event of the selected competition, while
                // entries cover every selected competition event.
                var rerideentries = RerideService.GetReridesForCompetitionEvents(
                    EventCompetitionSelection.AllSelectedCompetitionEvents,
                    new List<EventIds> { EventCompetitionSelection.SelectedCompetition.EventId });
                var cEvents = EventCompetitionSelection.AllSelectedCompetitionEvents.Select(e=>e.CompetitionEventId).ToList();
                var contestantEvents = await ConEventService.GetForCompetitionEvents(RodeoId, cEvents);

                var stockResponse = await StockService.GetListForRodeo(
                    RodeoId,
                    new List<EventIds> { EventCompetitionSelection.SelectedCompetition.EventId },
                    true,
                    ShowAllStock);

                // A failed stock response leaves the list null, and FillItemModels passes null on
                // to each row.
                ICollection<StockModel> stockList = null;
                if (stockResponse.Success)
                    stockList = stockResponse.Result;

                if (evententries == null || rerideentries == null)
                    return;

                // Orders by section, then by competition position inside a section; for example
                // (section 2, pos 1), (1, 3), (1, 1) becomes (1, 1), (1, 3), (2, 1). Rows, and
                // therefore posNum in FillItemModels, follow this order.
                evententries.Sort((x, y) =>
                {
                    if (x.SectionNumber.CompareTo(y.SectionNumber) == 0)
                        return x.CompetitionPosition.CompareTo(y.CompetitionPosition);
                    
                    return x.SectionNumber.CompareTo(y.SectionNumber);
                });

                FillItemModels(evententries, contestantEvents, stockList);
                // Rerides are appended after all entry rows, so reride rows always sit at the end
                // of the grid.
                await FillItemModels(rerideentries);

                BuildStockList();

                // The first selected competition event decides the button text: timed events add
                // rerides, other events add extras.
                if (SelectedCompetitionEvents != null && SelectedCompetitionEvents.Count > 0)
                    AddButtonText = LegacyUtil.GetEventType(SelectedCompetitionEvents[0].EventId) == EventType.Timed ? "Add Reride" : "Add Extra";
                else
                    AddButtonText = "Add Reride";
            }

            // Computed after the rows are built; its setter also switches the stock column caption
            // between Tag and Brand.
            IsTimedEvent = EventCompetitionSelection != null
                            && EventCompetitionSelection.SelectedCompetition != null
                            && EventCompetitionSelection.SelectedCompetition.Event != null &&
                            EventCompetitionSelection.SelectedCompetition.Event.EventType == EventType.Timed;

            if (setFocusToFirstRow && ItemModels != null)
            {
                // The first row with no stock whose contestant has not turned out becomes the
                // selection; if every row has stock or is turned out, nothing is selected.
                var selectedRow = ItemModels.FirstOrDefault(x => (x.StockId == null || x.StockId == 0) && x.HasNoTurnout);

                if (selectedRow == null)
                    SelectedStockDraw = null;
                else
                    SetSelectedItem(selectedRow);
            }

            if (setFocusToLastRow && ItemModels != null)
            {
                var selectedRow = ItemModels.LastOrDefault();

                if (selectedRow == null)
                    SelectedStockDraw = null;
                else
                    SetSelectedItem(selectedRow);
            }

            if(UseTagNumber)
                FocusManager.SetFocus(this, nameof(TagNumber));
            else
                FocusManager.SetFocus(this, "StockBrandTxt");

            // Only an empty draw needs a count of blank entries; SelectedCompetitionEventIds is
            // null when nothing is selected, which skips the service call.
            if(HasNoEntries && SelectedCompetitionEventIds != null)
                EntriesToCreate = CompetitionEventService.GetCompetitionEntryCountFromFlow(SelectedCompetitionEventIds);

            UseTagNumber = ActiveRodeo.UseTagNumber && !IsTimedEvent;
            IsLoading = false;
        }

        /// <summary>
        /// Builds one display row per contestant, per team or per blank position. A team's entries
        /// collapse into one row, ordered by TeamSeq, and the team id is recorded so later entries
        /// of the same team are skipped. Entries with neither team nor member are grouped by
        /// CompetitionPosition, which is recorded in its own list. posNum counts rows,
        /// not entries.
        /// </summary>
        private void FillItemModels(ICollection<EventEntry> evententries, List<ContestantEventDrawModel> contestantEvents, ICollection<StockModel> stockList)
        {
            // Team ids and blank positions already folded into a row, used to skip later entries
            // of the same team or position.
            var teamsAdded = new List<int>();
            var positionsAdded = new List<int>();

            ItemModels.Clear();

            var posNum = 1;
            foreach (var ee in evententries)
            {
                var ceList = new List<ContestantEvent>();

                List<EventEntry> eventEntryList;
                //Fill ContestantList with all ContestantEvents of Team Members
                if (ee.TeamId != null && ee.TeamId.Value > 0)
                {
                    if (teamsAdded.Contains(ee.TeamId.Value))
                        continue;

                    var contestantIdOrder = contestantEvents.Where(e=> e.ContestantEvent.RodeoId == RodeoId && e.TeamId == ee.TeamId)
                                                            .OrderBy(e=>e.TeamSeq)
                                                            .Select(e=> new {id = e.ContestantEvent.MemberId, seq = e.TeamSeq }).ToList();

                    ceList = contestantEvents.Where(e=> e.ContestantEvent.RodeoId == RodeoId && e.TeamId == ee.TeamId).Select(e=>e.ContestantEvent)
                                            .Distinct().OrderBy(e => contestantIdOrder.FirstOrDefault(z => z.id == e.MemberId)?.seq ?? 0).ToList();

                    eventEntryList =
                        evententries.Where(x => x.TeamId == ee.TeamId)
                            .OrderBy(e => contestantIdOrder.FirstOrDefault(z => z.id == e.MemberId)?.seq ?? 0)
                            .ToList();

                    teamsAdded.Add(ee.TeamId.Value);
                }
                else if (ee.MemberId != null)
                {
                    ceList = contestantEvents.Where(e => e.ContestantEvent.RodeoId == RodeoId && e.ContestantEvent.MemberId == ee.MemberId.Value).Select(e => e.ContestantEvent)
                        .Distinct()
                        .ToList();
                    // An entry for a single member forms its own row; duplicate ContestantEvent
                    // objects are removed with Distinct.
                    eventEntryList = new List<EventEntry> { ee };
                }
                else
                {
                    // Example: entries A and B of team 5, entry C for member 9, and blank entries
                    // D and E at position 4 give three rows (team 5, member 9, position 4) with
                    // posNum 1, 2 and 3.
                    if (positionsAdded.Contains(ee.CompetitionPosition))
                        continue;

                    eventEntryList = evententries.Where(x => x.CompetitionPosition == ee.CompetitionPosition).ToList();
                    positionsAdded.Add(ee.CompetitionPosition);
                }

                List<RideResult> existingRides = null;
                if (eventEntryList != null && eventEntryList.Count > 0)
                {
                    // Existing ride results are loaded per row and the call blocks on Result, so
                    // each row costs one synchronous service round trip.
                    existingRides = RideResultService.GetByEventEntries(eventEntryList.Select(x => x.EventEntryId).ToList()).Result;
                }

                var newItem = new DrawMaintenanceItemModel();
                // Rows with contestant events are filled from them; rows without, such as blank
                // positions, are labelled with the running posNum instead.
                if (ceList.Any())
                    newItem.FillObject(eventEntryList, ceList, stockList, existingRides);
                else
                {
                    newItem.FillObject(eventEntryList, posNum, stockList, existingRides);
                }

                ItemModels.Add(newItem);
                posNum++;
            }
            NotifyOfPropertyChange(() => HasNoEntries);
        }

        /// <summary>
        /// Adds one row per reride of the selected competition's event; rerides of other events are
        /// ignored. The stock list is fetched again for every reride, and each new row replaces the
        /// first row marked as a temporary reride, if one exists.
        /// </summary>
        private async Task FillItemModels(List<RerideEntry> rerideentries)
        {
            foreach (var re in rerideentries)
            {
                if (re.CompetitionEvent.EventId == EventCompetitionSelection.SelectedCompetition.EventId)
                {
                    var model = new DrawMaintenanceItemModel();
                    var stockResponse = await StockService.GetListForRodeo(
                        RodeoId,
                        new List<EventIds> { EventCompetitionSelection.SelectedCompetition.EventId },
                        true,
                        ShowAllStock);

                    ICollection<StockModel> stockList = null;
                    if (stockResponse.Success)
                        stockList = stockResponse.Result;

                    model.FillObject(re, stockList);
                    if (ItemModels.Any(x => x.IsTempReride))
                        ItemModels.Remove(ItemModels.FirstOrDefault(x => x.IsTempReride));
                    ItemModels.Add(model);
                }
            }
        }

        /// <summary>
        /// Reloads on every selection change, then raises the derived selection properties when the
        /// change type is not None and a competition is still selected.
        /// </summary>
        public async Task Handle(EventCompetitionChangedEvent message)
        {
            if (EventCompetitionSelection != null)
            {
                await LoadData(true);

                if (message.Payload.ChangedSelection != EventCompetitionSelectionType.None &&
                    (this.EventCompetitionSelection.SelectedCompetition != null))
                {
                    NotifyOfPropertyChange(() => SelectedEventIds);
                    NotifyOfPropertyChange(() => SelectedGos);
                    NotifyOfPropertyChange(() => ElementNameToFocus);
                    NotifyOfPropertyChange(() => SelectedCompetitions);                   
                    NotifyOfPropertyChange(() => SelectedCompetitionEvents);
                    NotifyOfPropertyChange(() => SelectedCompetitionEventIds);
                }
            }
        }

        #region Stock

        /// <summary>
        /// Collects stock whose brand equals the typed brand, ignoring case and surrounding spaces;
        /// for example " ab12 " matches "AB12". The list then decides whether the duplicate brand
        /// dialog is needed.
        /// </summary>
        public async Task<bool> StockSelectionChanged()
        {
            return await StockSelectionChanged(StockList.Where(x => x.StockBrand.Trim().ToUpper() == StockBrand.Trim().ToUpper()).ToList());
        }


        
        /// <summary>
        /// True while AssignStock runs; StockSelectionChanged and AssignStock return false at once
        /// while it is set, so a second key press during an awaited save does not start another
        /// assignment.
        /// </summary>
        private bool _isAssigningStock;
        /// <summary>
        /// Returns true only when more than one stock shares the brand and the dialog was shown;
        /// callers then stop their own work. Zero or one match returns false and leaves the
        /// selection alone.
        /// </summary>
        private async Task<bool> StockSelectionChanged(List<DrawMaintenanceItemModel> items)
        {
            if (_isAssigningStock)
                return false;

            if (items.Count> 1)
            {
                // If the current stock is already one of the matches, the user has already chosen
                // among them, so no dialog is shown.
                if (SelectedStock != null && SelectedStock.StockId > 0
                                          && items.Any(x => x.StockId == SelectedStock.StockId))
                    return false;

                var duplicate = IoC.Get<DuplicateBrandViewModel>();
                
                duplicate.SetStock(items);

                var okToContinue = ShowCustomDialog(duplicate, "Duplicate Stock Brand", true, true, false, false, "Ok", "Close", "Yes", "No");
                if (okToContinue == true)
                {
                    // Sets the backing field, not the property, so PreviousStock and the input
                    // fields are not updated before AssignStock runs with the picked stock.
                    _selectedStock = duplicate.SelectedStock;
                    await AssignStock();
                }
                else
                {
                    // Restoring the previous stock is queued at ContextIdle priority, so it runs
                    // after pending binding and input work on the UI thread.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedStock = PreviousStock;
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                    FocusManager.SetFocus(this, "StockBrand");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves a brand or tag lookup result. No match with a brand typed reports who already
        /// holds that brand among the draw rows and clears the stock inputs; one match becomes
        /// SelectedStock; several matches go through the duplicate brand dialog.
        /// </summary>
        private async Task FindStock(List<DrawMaintenanceItemModel> items)
        {
            if (!items.Any() && !string.IsNullOrEmpty(StockBrand))
            {
                try
                {
                    var existing = ItemModels.First(x => x.StockBrand != null && x.StockBrand.Trim().ToUpper() == StockBrand.Trim().ToUpper());

                    if (existing != null)
                    {
                        AddMessage(
                            MessageType.Error,
                            $"Stock Already Assigned to {existing.ContestantList.FirstOrDefault()?.ContestantNumberName}");
                    }
                }
                catch (Exception ex)
                {
                    AddMessage(MessageType.Error, "Error finding stock", ex.Message);
                }

                // Clearing SelectedStock empties the brand too, via UpdateStockData, so the user
                // starts the lookup again.
                SelectedStock = null;
                ContractorInitials = string.Empty;
                TagNumber = null;
                return;
            }

            NotifyOfPropertyChange(() => CanClearStock);
            NotifyOfPropertyChange(() => CanAssignStock);
            NotifyOfPropertyChange(() => CanAddStock);
            NotifyOfPropertyChange(() => StockIsDefault);
            NotifyOfPropertyChange(() => NotStockIsDefault);

            if (items.Count == 1)
            {
                var item = items.First();
                ContractorInitials = item.ContractorInitials;
                if (item.TagNumber == 0)
                    TagNumber = null;
                else
                    TagNumber = item.TagNumber;

                // The brand is written to the field and raised by hand so the StockBrand setter's
                // change check and its notifications are not involved.
                _stockBrand = item.StockBrand;
                NotifyOfPropertyChange(() => StockBrand);
                SelectedStock = item;
            }
            if(items.Count > 1)
                await StockSelectionChanged(items);
        }

        #region LostFocus

        /// <summary>
        /// Looks up stock by the typed tag number; an empty tag box ends the lookup without
        /// changing any selection.
        /// </summary>
        private async Task FindStockFromTagNumber()
        {
            if (!TagNumber.HasValue)
                return;
            var itemList = StockList.Where(s=>s.TagNumber == TagNumber).ToList();

            await FindStock(itemList);
        }

        /// <summary>
        /// Looks up stock by the typed brand, with the same case-insensitive, trimmed comparison as
        /// StockSelectionChanged.
        /// </summary>
        public async Task FindStockFromBrand()
        {
            var itemList = StockList.Where(x => x.StockBrand.Trim().ToUpper() == StockBrand.Trim().ToUpper()).ToList();

            await FindStock(itemList);
        }
        #endregion  LostFocus

        #endregion

        #region Assign
        /// <summary>
        /// Adds the selected stock as an extra ride rather than to a contestant's entry. A
        /// duplicate brand first goes through the dialog, an already added stock needs
        /// confirmation, and a placeholder extra row without stock is dropped before the new reride
        /// rows are saved and shown.
        /// </summary>
        public async Task AddStock()
        {
            if (SelectedStock != null && StockList.Where(x => x.StockBrand.Trim().ToUpper() == SelectedStock.StockBrand.Trim().ToUpper()).ToList().Count > 1)
                if (await StockSelectionChanged())
                    return;

            var item = SelectedStock;
            // The stock becomes an extra ride when the selected row is an extra ride, or when no
            // row is selected at all.
            if (item != null && SelectedStockDraw != null && SelectedStockDraw.EntryType == StockEntryType.ExtraRide)
                item.EntryType = StockEntryType.ExtraRide;
            else if (SelectedStock != null && SelectedStockDraw == null)
                item.EntryType = StockEntryType.ExtraRide;

            if (item == null)
            {
                AddMessage(MessageType.Error, "Please select a Stock entry to add from the bottom list", "");
                return;
            }

            var existingStock = ItemModels.Where(s => s.StockId == item.StockId);
            if (existingStock != null && existingStock.Count() > 0)
            {
                // For timed events a stock may be added as an extra only once; other cases only
                // ask for confirmation before adding it again.
                if (IsTimedEvent)
                {
                    if (existingStock.Any(x => x.EntryType == StockEntryType.ExtraRide))
                    {
                        AddMessage(MessageType.Error, $"This stock has already been added as an extra.", "");
                        ShowMessage("This stock has already been added as an extra.");
                        return;
                    }
                }

                if (!AskYesNoQuestion("Already Assigned", "This stock already assigned to this performance.  Are you sure you want to add this stock again?", 100, 200))
                    return;
            }

            // A leftover extra-ride row with no stock that is not the temporary reride row is
            // removed so the new reride takes its place.
            var placeHolderRide = ItemModels.FirstOrDefault(i => i.EntryType == StockEntryType.ExtraRide
                                                      && !i.IsTempReride
                                                      && (i.StockId == null || i.StockId == 0));
            if(placeHolderRide != null) 
                ItemModels.Remove(placeHolderRide);
            
            var newRerides = CreateRerides(item, 1);
            
            await SaveRerideEntries(newRerides);
            await FillItemModels(newRerides);
            // Passing -1 with no open selected row makes DownArrowPressed pick the first row that
            // still needs stock.
            DownArrowPressed(-1);
            SelectedStock = null;
        }

        /// <summary>
        /// Gives each reride record its own new Stock and Contractor objects copied from the row;
        /// StockId is copied only when the row has one, otherwise the record keeps its current
        /// StockId.
        /// </summary>
        private List<RerideEntry> UpdateRerideContractorStock(DrawMaintenanceItemModel item, List<RerideEntry> newRerides)
        {
            foreach (var re in newRerides)
            {
                var contractor = new Contractor();
                var stock = new Stock();
                contractor.Name = item.ContractorName;
                contractor.Initials = item.ContractorInitials;
                stock.Name = item.StockName;
                stock.Brand = item.StockBrand;
                if (item.StockId.HasValue)
                    re.StockId = stock.StockId = item.StockId.Value;

                stock.Contractor = contractor;
                re.Stock = stock;
            }

            return newRerides;
        }

        /// <summary>
        /// Builds one reride record per selected competition event of section 0, skipping the
        /// Exhibition event. All records share the next reride number, one above the highest
        /// existing one; for example existing numbers 1, 2 and 4 give 5, and none gives 1.
        /// </summary>
        private List<RerideEntry> CreateRerides(DrawMaintenanceItemModel item, int count)
        {
            var newRerides = new List<RerideEntry>();

            // One Stock and one Contractor object are built here and attached to every record
            // created in this call.
            var contractor = new Contractor();
            var stock = new Stock();

            var compEventList = EventCompetitionSelection.AllSelectedCompetitionEvents.Where(s=>s.SectionNumber == 0).ToList();
            var existingRides = RerideService.GetRerideEntries(compEventList);

            count = (existingRides != null && existingRides.Count > 0) ? existingRides.Max(x => x.RerideNumber) : 0;

            foreach (var ce in compEventList)
            {
                if (ce.EventId != EventIds.Exhibition)
                {

                    var norecord = new RerideEntry { RerideNumber = count + 1 };

                    // A null item gives StockId 0, which is how ModifyRerides creates a reride
                    // still waiting for stock.
                    norecord.StockId = item?.StockId ?? 0;
                    norecord.RodeoId = RodeoId;
                    
                    newRerides.Add(norecord);

                    norecord.CompetitionEventId = ce.CompetitionEventId;
                    norecord.CompetitionEvent = ce;
                    
                    contractor.Name = item?.ContractorName;
                    contractor.Initials = item?.ContractorInitials;
                    stock.Name = item?.StockName;
                    stock.Brand = item?.StockBrand;

                    stock.Contractor = contractor;
                    norecord.Stock = stock;
                    
                }
            }

            return newRerides;
        }

        /// <summary>
        /// Empties the three inputs before selecting, so a null row leaves them blank; a non-null
        /// row then refills them from its own stock in the SelectedStockDraw setter.
        /// </summary>
        private void SetSelectedItem(DrawMaintenanceItemModel newSelectedItem)
        {
            ContractorInitials = string.Empty;
            StockBrand = string.Empty;
            TagNumber = null;
            SelectedStockDraw = newSelectedItem;
            if (newSelectedItem == null)
                SelectedStock = null;
        }

        /// <summary>
        /// Moves the selection to the next row that still needs stock. A selected row without stock
        /// and without turnout stays selected; with another selected row the first open row is
        /// chosen. With no selection, -1 picks the first open row, and a position walks forward
        /// past turned-out rows. When nothing qualifies the last row is selected; errors are shown
        /// and logged.
        /// </summary>
        public void DownArrowPressed(int currentPosition)
        {
            if (ItemModels != null)
            {
                try
                {
                    DrawMaintenanceItemModel selectedRow = null;

                    if (SelectedStockDraw != null && ItemModels.IndexOf(SelectedStockDraw) < ItemModels.Count)
                    {
                        if (!SelectedStockDraw.StockIdPopulated && SelectedStockDraw.HasNoTurnout)
                        {
                            selectedRow = SelectedStockDraw;
                        }
                        else
                        {
                            selectedRow = ItemModels.Where(x => x.HasNoTurnout && !x.StockIdPopulated)
                                .FirstOrDefault();
                        }
                    }
                    else
                    {
                        if(ItemModels.Any(x=>!x.StockIdPopulated))
                        {
                            if (currentPosition < 0)
                                selectedRow = ItemModels.FirstOrDefault(x => (x.StockId == null || x.StockId == 0) && x.HasNoTurnout);
                            else
                            {
                                // Example: from position 1 with five rows where row 2 is turned
                                // out and row 3 is not, the loop checks 2, skips it, and stops at
                                // 3; past the end it yields null and the last row is chosen.
                                do
                                {
                                    currentPosition++;
                                    if (currentPosition < ItemModels.Count)
                                        selectedRow = ItemModels[currentPosition];
                                    else
                                        selectedRow = null;
                                } while (selectedRow != null && !selectedRow.HasNoTurnout);
                            }
                        }
                    }
                    if (selectedRow != null)
                    {
                        SetSelectedItem(selectedRow);
                        FocusManager.SetFocus(this, ElementNameToFocus);
                    }
                    else
                    {
                        selectedRow = ItemModels.Last();
                        SetSelectedItem(selectedRow);
                        FocusManager.SetFocus(this, ElementNameToFocus);
                    }
                }
                catch (Exception ex)
                {
                    AddMessage(MessageType.Error, $"Error going to next record: {ex.Message.SafeTrim()}");
                    LoggerService.Instance.Log(LogLevel.Error, $"Error going to next record: {ex.Message.SafeTrim()}", RodeoId);
                }
            }
        }

        /// <summary>
        /// Handles the temporary reride row that trails a fully stocked draw. If it exists and the
        /// typed brand resolves to a stock, that stock is copied onto the row, saved on the
        /// placeholder rerides and entries, and removed from the stock list. A new placeholder
        /// reride with no stock is then created and its first stock-less row becomes the temporary
        /// one.
        /// </summary>
        private async Task ModifyRerides()
        {
            if(ItemModels.Any(x=>x.IsTempReride))
            {
                var reride = ItemModels.First(x => x.IsTempReride);
                await FindStockFromBrand();
                // An unmatched brand sets SelectedStock to null; the temporary row is then kept.
                if (SelectedStock == null)
                    return;
                reride.StockId = SelectedStock.StockId;
                reride.ContractorInitials = SelectedStock.ContractorInitials;
                reride.ContractorName = SelectedStock.ContractorName;
                reride.StockBrand = SelectedStock.StockBrand;
                reride.StockName = SelectedStock.StockName;
                reride.DeliveryCode = SelectedStock.DeliveryCode;
                ReridesPlaceholder = UpdateRerideContractorStock(reride, ReridesPlaceholder);
                await SaveRerideEntries(ReridesPlaceholder);
                StockList.Remove(SelectedStock);
                await EventEntryService.SetStockIdForEntries(reride.ItemIds, reride.StockId);
                ReridesPlaceholder = null;
                reride.IsTempReride = false;
            }

            // The count passed here is replaced inside CreateRerides by the highest saved reride
            // number.
            var newReride = CreateRerides(null, ItemModels.Count(x => x.EntryType == StockEntryType.ExtraRide));
            ReridesPlaceholder = newReride;

            await FillItemModels(newReride);
            ItemModels.First(x => x.StockId == 0).IsTempReride = true;
        }

        /// <summary>
        /// Each record is saved with its Rodeo, Stock and CompetitionEvent references set to null,
        /// so AddNew receives only the record's own fields and ids; the references are put back
        /// only after a successful add. A failure is logged and the loop goes on with the next
        /// record.
        /// </summary>
        private async Task SaveRerideEntries(List<RerideEntry> newRerides)
        {
            foreach (var r in newRerides)
            {
                var tempRodeo = r.Rodeo;
                var tempStock = r.Stock;
                var tempCE = r.CompetitionEvent;
                r.Rodeo = null;
                r.Stock = null;
                r.CompetitionEvent = null;
                try
                {
                   await RerideService.AddNew(r);

                    r.Rodeo = tempRodeo;
                    r.Stock = tempStock;
                    r.CompetitionEvent = tempCE;
                }
                catch (Exception ex)
                {
                    LoggerService.Instance.Log(LogLevel.Error, ex, "Error in SaveRerideEntries", newRerides, null);
                }
            }
        }

        /// <summary>
        /// Assigns the selected stock to the selected draw row.
        /// </summary>
        public Task AssignStock()
        {
            return AssignStock(SelectedStockDraw);
        }

        

        /// <summary>
        /// Clears both selections, moves focus back to the lookup box and leaves the screen.
        /// </summary>
        public void Done()
        {
            SelectedStock = null;
            SelectedStockDraw = null;
            if(UseTagNumber)
                FocusManager.SetFocus(this, nameof(TagNumber));
            else
                FocusManager.SetFocus(this, "StockBrandTxt");
            GoHome();
        }

        /// <summary>
        /// Both handlers ignore the clicked row and act on the current selections instead.
        /// </summary>
        public Task RowSelect(DrawMaintenanceItemModel item)
        {
            return AssignStock();
        }

        public Task ContextMenuAddStock(DrawMaintenanceItemModel item)
        {
            return AddStock();
        }
        /// <summary>
        /// Assigns SelectedStock to a draw row, defaulting to SelectedStockDraw. Extra-ride rows go
        /// to AddStock. Otherwise the user confirms a stock already in this draw or a row that
        /// already has stock, then entries are saved. Stock already used elsewhere needs a
        /// confirmation before it is forced. Finally the row is swapped, the stock list rebuilt,
        /// rerides handled and the selection moved on. The flag is always reset in finally,
        /// including on early returns.
        /// </summary>
        public async Task<bool> AssignStock(DrawMaintenanceItemModel obj)
        {
            if (_isAssigningStock)
                return false;

            _isAssigningStock= true;
            try
            {
                if (obj == null)
                {
                    if (SelectedStockDraw != null)
                        obj = SelectedStockDraw;
                    else
                    {
                        AddMessage(MessageType.Warning, "No event entry line item selected.");
                        return false;
                    }
                }
                // The row's index is kept so the replacement can be inserted at the same place and
                // the next-row search can start from there.
                var saveCurrentPosition = ItemModels.IndexOf(obj);
                var item = SelectedStock;
                if (item == null)
                    return false;

                if (obj.EntryType == StockEntryType.ExtraRide)
                {
                    await AddStock();
                    NotifyOfPropertyChange(() => StockList);
                    return true;
                }

                var existingStock = ItemModels.Where(s => s.StockId == item.StockId);

                if (existingStock != null && existingStock.Count() > 0)
                {
                    // A repeated stock needs confirmation except in timed events where every
                    // selected competition is a Meadow competition, where it is assigned without
                    // asking.
                    if (!IsTimedEvent || SelectedCompetitions.Any(s => s.CompetitionType != CompetitionType.Meadow))
                    {
                        if (!AskYesNoQuestion("Already Assigned",
                            "This stock already assigned to this performance.  Are you sure you want to add this stock again?",
                            100, 200))
                            return false;
                    }

                }
                else if (obj.StockId != null && !obj.IsTempReride &&
                         !AskYesNoQuestion("Contestant has stock",
                             $"Contestant already has stock with brand {obj.StockBrand} assigned.{Environment.NewLine}{Environment.NewLine}Are you sure you want to replace?", 200,
                             100))
                {
                    AddMessage(MessageType.Info, "Save cancelled.");
                    return false;
                }

                if (!obj.IsTempReride)
                {
                    // The stock model takes over the row's contestants, turnout, ride data, entry
                    // ids and position, and then replaces the row in the grid.
                    item.ContestantList = obj.ContestantList;
                    item.Turnout = obj.Turnout;
                    item.RideData = obj.RideData;
                    item.ItemIds = obj.ItemIds;
                    item.Position = obj.Position;

                    var response = await EventEntryService.SetStockIdForEntries(item.ItemIds, item.StockId);

                    // Entries whose stock is reported as StockUsed are sent again with the third
                    // argument set to true, and the response of that second call is checked next.
                    var jackpots = response.Where(r=>r.Result == StockEventResultType.StockUsed).ToList();
                    if (jackpots.Any())
                    {
                        response = await EventEntryService.SetStockIdForEntries(jackpots.Select(r=>r.ItemId).ToList(), item.StockId, true);
                    }

                    // Any result other than the default value means the stock is assigned
                    // elsewhere; the first result supplies the go and perf numbers for the
                    // message, and confirming resends every item with the third argument set to
                    // true.
                    if (response.Any(r => r.Result != default(StockEventResultType)))
                    {
                        var jp = response.First();
                        var contList = obj.ContestantList.Select(m => $"'{m.Member.GetGivenName()}'").ToList();
                        var contestantString = string.Join(", and ", contList);
                        var plural = contList.Count > 1 ? "s" : "";
                        if (!AskYesNoQuestion("Stock Already Assigned",
                            $"The stock '{SelectedStock.StockBrand}' has already been assigned to contestant{plural} {contestantString} in Go {jp.GoNumber}, Perf {jp.CompetitionNumber}.{Environment.NewLine}{Environment.NewLine}Are you sure you want to assign?",
                            200, 100))
                        {
                            StockBrand = "";
                            ContractorInitials = "";
                            TagNumber = null;
                            return false;
                        }

                        response = await EventEntryService.SetStockIdForEntries(response.Select(r=>r.ItemId).ToList(), item.StockId, true);
                    }
                    
                    ItemModels.Insert(saveCurrentPosition, item);
                    ItemModels.Remove(obj);
                    // A row that had its own stock gives it back to the top of the stock list
                    // before BuildStockList refreshes the list.
                    if(obj.StockIdPopulated)
                        StockList.Insert(0, obj);
                }

                BuildStockList();

                // Once a temporary reride row exists, or every row has stock or is turned out,
                // ModifyRerides fills that row or adds a new placeholder reride.
                if (ItemModels.Any(x => x.IsTempReride)
                    || ItemModels.All(x => x.StockId.HasValue || !x.HasNoTurnout))
                {
                    await ModifyRerides();
                }

                DownArrowPressed(saveCurrentPosition);

                // For the rough stock, wild cow milking and tie-down events, the assigned stock is
                // also recorded as rodeo stock for the first selected event id.
                if (SelectedEventIds.Contains(EventIds.Rough_Stock)
                    || SelectedEventIds.Contains(EventIds.Wild_Cow_Milking)
                    || SelectedEventIds.Contains(EventIds.Tiedown_and_Gup)
                   )
                {
                    await this.StockService.AddToRodeoStock(RodeoId, SelectedEventIds.First(), item);
                }

                SelectedStock = null;

                return true;
            }
            finally
            {
                _isAssigningStock = false;
            }
        }

        #endregion Assign

        #region Buttons
        /// <summary>
        /// Replaces the stock list with the service's stock for the selected competition and its
        /// start date, honouring ShowAllStock.
        /// </summary>
        private void BuildStockList()
        {
            var stock = EventEntryService.GetStockList(RodeoId, EventCompetitionSelection.SelectedCompetition.Competition.StartDate.Value,
                EventCompetitionSelection.SelectedCompetition, ShowAllStock);
            StockList.Clear();
            StockList.AddRange(stock);
        }

        /// <summary>
        /// Clearing is possible only for a selected row with a positive stock id.
        /// </summary>
        public bool CanClearStock => SelectedStockDraw != null && SelectedStockDraw.StockId > 0;

        public bool CanAssignStock => SelectedStockDraw != null && SelectedStock != null;

        /// <summary>
        /// Adding an extra needs a selected stock or a brand match, and a selected competition
        /// event in section 0, because CreateRerides only makes rerides for section 0 events.
        /// </summary>
        public bool CanAddStock => (SelectedStock != null || StockList.Where(x => x.StockBrand.Trim().ToUpper() == StockBrand.Trim().ToUpper()).ToList().Count >= 1) && SelectedCompetitionEvents.Any(s=>s.SectionNumber == 0);
        
        /// <summary>
        /// True only while no draw row is selected and a stock is selected or more than one stock
        /// matches the typed brand.
        /// </summary>
        public bool StockIsDefault => SelectedStockDraw == null && (SelectedStock != null || StockList.Where(x => x.StockBrand.Trim().ToUpper() == StockBrand.Trim().ToUpper()).ToList().Count > 1);

        public bool NotStockIsDefault => !StockIsDefault;

        public async Task<bool> ClearRowStock(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled so it does not also trigger the row's own handlers.
            e.Handled = true;
            var contextItem = sender as DrawMaintenanceItemModel;
            return await ClearStock(contextItem);
        }

        public async Task<bool> ContextMenuAssignStock(object sender)
        {
            var contextItem = sender as DrawMaintenanceItemModel;
            return await AssignStock(contextItem);
        }

        public async Task<bool> ContextMenuClearStock(object sender)
        {
            var contextItem = sender as DrawMaintenanceItemModel;
            return await ClearStock(contextItem);
        }

        /// <summary>
        /// Runs the brand lookup on Return or Tab; only Return then assigns the stock and stops the
        /// key from moving focus.
        /// </summary>
        public async Task CheckDuplicate(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Tab)
                return;

            await FindStockFromBrand();

            if (e.Key == Key.Return)
            {
                await AssignStock();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same flow as CheckDuplicate, but the lookup uses the typed tag number.
        /// </summary>
        public async Task CheckTagDuplicate(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Tab)
                return;

            await FindStockFromTagNumber();

            if (e.Key == Key.Return)
            {
                await AssignStock();
                e.Handled = true;
            }
        }

        public async Task ClearStock()
        {
            await ClearStock(SelectedStockDraw);
        }

        /// <summary>
        /// After a confirmation, sends one request per row with a null stock id. Rows whose ids
        /// come back as ExistingRide or StockUsed keep their stock and are listed by brand. The
        /// rest are counted; for example 10 rows with 2 blocked and 1 used reports 7. The draw is
        /// reloaded without moving the selection to the first row.
        /// </summary>
        public async Task ClearAllStock()
        {
            if (!AskYesNoQuestion("Clear Stock",
               "Are you sure you want to clear all the stock for this event?"))
                return;

            var s = ItemModels.Select(m => new UpdateStockEventRequest
            {
                EntryType = m.EntryType, 
                ItemIds = m.ItemIds,
                StockId = null
            }).ToList();

            var response = await DrawMaintenanceService.UpdateStockEventId(RodeoId, s);

            var existingRideIds = response.Where(r => r.Result == StockEventResultType.ExistingRide).Select(r => r.ItemId);
            var stockUsedIds = response.Where(r => r.Result == StockEventResultType.StockUsed).Select(r=>r.ItemId);

            var existingRides = ItemModels.Where(m => m.ItemIds.Any(id => existingRideIds.Contains(id))).ToList();
            var usedStock = ItemModels.Where(m => m.ItemIds.Any(id => stockUsedIds.Contains(id))).ToList();

            var existing = existingRides.Any();
            var stockUsed = usedStock.Any();
            if (existing)
            {
                var list = string.Join(", ", existingRides.Select(i => "'" + i.StockBrand + "'").ToList());
                AddMessage(MessageType.Error, "Stock in Existing Ride", $"The following stock could not be removed {list}");
            }
            if (stockUsed)
            {
                var list = string.Join(", ", usedStock.Select(i => "'" + i.StockBrand + "'").ToList());
                AddMessage(MessageType.Error, "Stock Already Used for Reride", $"The following stock could not be removed {list}");
            }

            if (!existing && !stockUsed)
                AddMessage(MessageType.Success, "All stock successfully removed.");
            else
            {
                var clearedCount = ItemModels.Count - existingRides.Count - usedStock.Count;
                if (clearedCount > 0)
                    AddMessage(MessageType.Success, $"Successfully removed {clearedCount} stock.");
            }

            await LoadData(false);
        }

        /// <summary>
        /// Adds EntriesToCreate blank entries to the selected competition events; failures are
        /// logged and shown, and the draw is reloaded either way.
        /// </summary>
        public async Task CreateEntries()
        {
            try
            {
                LoggerService.Instance.Info(LogTaskType.DrawMaintenance, $"Adding {EntriesToCreate} Blank entries to rodeo", "", "", SelectedCompetitionEventIds, "");
                await EventEntryService.CreateBlankEntries(EntriesToCreate, SelectedCompetitionEventIds, RodeoId);
            }
            catch(Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, $"Error Creating Blank Entries: {ex.Message}", null, RodeoId);
                ShowMessage($"Error creating entries: {ex.Message}");
            }
            await LoadData(true);
        }

        /// <summary>
        /// Opens stock maintenance with ReturnToDraw set.
        /// </summary>
        public async Task StockMaintenance()
        {
            var sVm = IoC.Get<StockMaintenanceViewModel>();
            sVm.ReturnToDraw = true;
            ChangeView(sVm);
        }

        /// <summary>
        /// Clears stock from one row. Extra rides delete each reride whose stock is not used by an
        /// entry of its competition event. Normal rows clear the stock of every entry that has no
        /// ride result with that stock, and blank the row's stock fields. Success is false only
        /// when an extra ride's stock is in use; entries kept for their rides only add an error
        /// message.
        /// </summary>
        public async Task<bool> ClearStock(DrawMaintenanceItemModel item, bool loadItems = true)
        {
            if (item == null)
                return false;

            var saveCurrentPosition = ItemModels.IndexOf(item);

            var success = true;
            var doSave = false;
            var removedReride = false;

            if (item.EntryType == StockEntryType.ExtraRide)
            {
                foreach (var id in item.ItemIds)
                {
                    var reride = RerideService.GetById(id);
                    if (reride != null && reride.CompetitionEventId != null && item.StockId != null)
                    {
                        var existingStock = EventEntryService.GetByCompetitionEventAndStock(reride.CompetitionEventId.Value, item.StockId.Value);
                        if (existingStock != null && existingStock.Any())
                        {
                            AddMessage(MessageType.Error, "This stock has already been used.", "");
                            success = false;
                        }
                        else
                        {
                            RerideService.Delete(id);
                            removedReride = true;
                            doSave = true;
                        }
                    }
                }
            }
            else
            {
                var entryIdsToSet = new List<int>();

                var entries = await EventEntryService.GetList(item.ItemIds) ;

                // Entries without stock contribute 0 to the list of stock ids passed to the ride
                // lookup.
                var stockIds = entries?.Select(x => x.StockId ?? 0).ToList();
                var compEventIds = SelectedCompetitionEventIds;

                List<RideResult> rides = null;
                if (stockIds != null && stockIds.Any())
                {
                    rides = await RideResultService.GetRidesForStock(RodeoId, stockIds, compEventIds);
                }

                if (entries != null && entries.Any())
                {
                    foreach (var ee in entries)
                    {
                        // A ride result keeps an entry's stock only when it matches that entry,
                        // its stock and its competition event together.
                        if (rides != null && rides.Any(x => x.EventEntryId == ee.EventEntryId && x.StockId == ee.StockId && x.CompetitionEventId == ee.CompetitionEventId))
                            AddMessage(MessageType.Error, "There are existing Ride records tied to this Event Entry, Stock is not cleared.", "");
                        else
                        {
                            entryIdsToSet.Add(ee.EventEntryId);
                            doSave = true;
                        }
                    }
                }

                if (doSave && entryIdsToSet.Any())
                {
                    await EventEntryService.SetStockIdForEntries(entryIdsToSet, null, true);

                    item.StockBrand = null;
                    item.StockId = null;
                    item.StockName = null;
                    item.StockNumber = 0;
                    item.TagNumber = 0;
                    item.ContractorInitials = null;
                    item.ContractorName = null;
                    item.DeliveryCode = null;

                    NotifyOfPropertyChange(() => ItemModels);
                }
            }

            // The selection moves on before any reload, and a removed reride reloads the whole
            // draw so its row disappears.
            DownArrowPressed(saveCurrentPosition);
            if (removedReride)
                await LoadData();
            BuildStockList();

            // The success message appears only when nothing was blocked and at least one record
            // was changed.
            if (success & doSave)
            {
                AddMessage(MessageType.Success, "Stock has been cleared from record", "");
            }

            return success;
        }

        /// <summary>
        /// Starts the turnout dialog for the selected row's entries. It is refused when any
        /// contestant already has points in all assigned perfs. Confirming recalculates payouts and
        /// reloads. The method returns true whether or not the dialog was confirmed.
        /// </summary>
        public async Task<bool> Turnout()
        {
            // Nothing is done when no draw row is selected.
            if (SelectedStockDraw == null)
                return false;
            foreach (var member in SelectedStockDraw.ContestantList)
            {
                if (await ConEventService.HasPointsInAllAssignedPerfs(RodeoId, member.MemberId))
                {
                    var message = string.Format(Resources.ContestantAlreadyHasPointsMessage, member.Member.PublishName);
                    ShowMessage(Resources.ContestantAlreadyHasPointsTitle, message);
                    return false;
                }
            }

            var vm = IoC.Get<ContestantTurnoutViewModel>();
            vm.EventEntries = await EventEntryService.GetList(SelectedStockDraw.ItemIds);
            var dialog = IoC.Get<DialogViewModel>();
            dialog.Content = vm;
            dialog.Title = vm.Title;
            dialog.ShowCancelButton = false;
            var result = WindowManager.ShowDialog(dialog);
            if (result.HasValue)
            {
                if (result == true)
                {
                    await RecalcPayouts();
                    await LoadData();                    
                }
            }
            return true;
        }

        /// <summary>
        /// Marks every selected competition event complete, then works through each selected event.
        /// Events with day money pay it for other perfs found by GetNonMatchingOriginalCEs, and pay
        /// final-go day money once all rides are complete. Then standings and payoffs are
        /// recalculated whenever DoCalcPayout says so.
        /// </summary>
        private async Task RecalcPayouts()
        {
            var selectedCompEvents = await CompetitionEventService.GetCompetitionEvents(SelectedCompetitionEventIds);
            foreach (var ce in selectedCompEvents)
            {
                await this.CompetitionEventService.SetComplete(ce.CompetitionEventId);
            }

            /*
             * Check for event numbers not in original event numbers but the same event
             */
            foreach (var evt in SelectedEventIds)
            {
                var config = EventConfigurationService.GetEventConfigForRodeoEvent(RodeoId, evt);
                if (config.DayMoneyPayoutPositions > 0)
                {
                    var cEvts = await
                            CompetitionEventService.GetSamePerfCompetitionEvents(selectedCompEvents.Where(c => c.EventId == evt).First().CompetitionEventId);

                    var otherPerfs = await EventEntryService.GetNonMatchingOriginalCEs(cEvts, RodeoId);

                    if (otherPerfs != null && otherPerfs.Count > 0)
                    {
                        var dayMoney = await DayMoneyCalculationService.GetDayMoneyAsync(ActiveRodeo.RodeoId, evt, otherPerfs);
                        dayMoney.CompetitionEventIds = otherPerfs;
                        await RideResultService.SaveDayMoneyPayoffs(dayMoney, ActiveRodeo.RodeoId);
                    }

                    if (await StandingsService.AllRidesComplete(cEvts))
                    {
                        // Only the first selected competition event's go type decides whether
                        // final day money is paid.
                        if (SelectedCompetitionEvents.FirstOrDefault().GoType == GoType.Final)
                        {
                            var dayMoney =
                                await DayMoneyCalculationService.GetDayMoneyAsync(ActiveRodeo.RodeoId, evt,
                                    cEvts);
                            dayMoney.CompetitionEventIds = cEvts;
                            await RideResultService.SaveDayMoneyPayoffs(dayMoney, ActiveRodeo.RodeoId);
                        }
                    }
                }

                if (await CompetitionEventService.DoCalcPayout(config, selectedCompEvents))
                {
                    await RideResultService.UpdateStandingsPayoff(RodeoId, SelectedCompetitionEventIds);

                    await PayoffCalculationService.CalculateAndSavePayoffForEventAsync(
                        RodeoId,
                        SelectedCompetitionEventIds);
                }
            }
        }

        #endregion Buttons

        #region Overriden Methods
        /// <summary>
        /// Subscribes again, starts LoadData without awaiting it, and then activates the base
        /// screen, so loading runs on while activation completes.
        /// </summary>
        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            LoadData();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        /// <summary>
        /// A rodeo change with a payload empties both grids and the selected competition events, so
        /// nothing from the previous rodeo stays on screen.
        /// </summary>
        public override void Handle(RodeoChangedEvent message)
        {
            base.Handle(message);
            if (message.Payload != null)
            {
               ItemModels.Clear();
               StockList.Clear();
               if(EventCompetitionSelection != null)
                    EventCompetitionSelection.AllSelectedCompetitionEvents = null;
            }
        }
        #endregion

        #endregion
    }
}
