/*
 * Runs the contractor maintenance screen for the active rodeo. Three ContractorListViewModel
 * instances show the contractors outside the rodeo, the rodeo's primary contractors and its sub
 * and co contractors, and an edit panel bound to this class adds or updates one contractor.
 * LoadInit fills the event, country, state and contractor-type pick lists, then reloads the three
 * lists through the ContractorListChangedEvent handler. Picking a row raises
 * ContractorListItemSelectedEvent, which clears the other lists' selections and copies the
 * contractor into the edit fields. AddMode and EditMode decide which buttons and texts show, and
 * SetEditFields is the shared path that loads or blanks the fields. Save validates, writes the
 * contractor, links it to the rodeo and its checked event configurations, and reloads the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Models;



namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Handles five event types: list changes, row selection (the only one handled asynchronously),
    /// list messages, drag status and rodeo changes.
    /// </summary>
    public class ContractorMaintenanceViewModel : ValidatingScreen<ContractorMaintenanceViewModel>, IHandle<ContractorListChangedEvent>, IHandleWithTask<ContractorListItemSelectedEvent>, IHandle<ContractorListMessageEvent>, IHandle<ContractorDragStatusEvent>, IHandle<RodeoChangedEvent>
    {
        private int _rodeoId;

        private string _message;

        private string _filter { get; set; }

        private bool _addMode;

        private bool _editMode;

        private string _buttonText;

        private bool _stockVisibility;

        #region Properties

        private IStockService StockService { get; }
        private IContractorService ContractorService { get; }
        private IContestantService ContestantService { get; }
        private IStateService StateService { get; }
        private IEventService EventService { get; }
        private IEventConfigurationService EventConfigurationService { get; }
        private IRodeoStockContractorEventConfigurationService RodeoStockContractorEventConfigurationService { get; }
        private IRodeoService RodeoService { get; }
        private IDownloadRunner DownloadRunner { get; }
        private ICountryService CountryService { get; }
        private IWindowManager WindowManager { get; set; }

        /// <summary>
        /// The four pick-list collections are created before Initialize runs, because its
        /// SetEditFields call looks up default entries in ContractorTypes, Countries and States.
        /// Those collections are still empty at that point, so each lookup gives null.
        /// </summary>
        public ContractorMaintenanceViewModel(
                                              IStockService stockService,
                                              IContractorService contractorService,
                                              IStateService stateService,
                                              ICountryService countryService,
                                              IWindowManager windowManager,
                                              IEventService eventService,
                                              IEventConfigurationService eventConfigurationService,
                                              IContestantService contestantService,
                                              IRodeoService rodeoService,
                                              IDownloadRunner downloadRunner,
                                              IRodeoStockContractorEventConfigurationService rodeoStockContractorEventConfigurationService
                                             )
        {
            StockService = stockService;
            ContractorService = contractorService;
            ContestantService = contestantService;

            EventConfigurationService = eventConfigurationService;
            RodeoStockContractorEventConfigurationService = rodeoStockContractorEventConfigurationService;

            StateService = stateService;
            CountryService = countryService;

            // OnActivate subscribes again on every activation.
            EventAggregator.Subscribe(this);
            WindowManager = windowManager;
            EventService = eventService;
            RodeoService = rodeoService;
            DownloadRunner = downloadRunner;
            ContractorTypes = new ObservableCollection<SelectionModelBase<StockContractorTypeIds>>();
            Events = new ObservableCollection<SelectionModelBase<EventIds>>();
            States = new ObservableCollection<SelectionModelBase<StateIds>>();
            Countries = new ObservableCollection<SelectionModelBase<CountryIds>>();

            // Setup and Initialize Data Access
            Initialize();

            // The three lists are built after Initialize, so the selection setters that Initialize
            // calls find null list view models and only raise EditEnabled. The available list gets
            // no type list, the primary list gets Primary, and the sub list gets Sub, Co and
            // Unknown.
            AvailableContractorsViewModel = new ContractorListViewModel(null, true, 0, 
                                                                        true, false,
                                                                        stockService, 
                                                                        contractorService, windowManager);
            PrimaryContractorsViewModel   = new ContractorListViewModel(new List<StockContractorTypeIds>() {StockContractorTypeIds.Primary}, false, 1,
                                                                        true, false, 
                                                                        stockService, contractorService, windowManager);
            SubContractorsViewModel       = new ContractorListViewModel(new List<StockContractorTypeIds>() {StockContractorTypeIds.Sub, StockContractorTypeIds.Co, StockContractorTypeIds.Unknown}, false, 0,
                                                                         true, false, 
                                                                         stockService, contractorService, windowManager);
        }

        /// <summary>
        /// Puts the screen into its idle state: no selection in any list, neither mode, and edit
        /// fields blanked to the Sub type, the United States and the blank state. The constructor
        /// runs it, and so does each activation.
        /// </summary>
        private void Initialize()
        {
            Title = "Contractor Maintenance";

            SelectedItem                   = null;
            SelectedPrimaryContractorItem  = null;
            SelectedSubContractorItem      = null;
            AddMode = false;
            EditMode = false;
            SetEditFields(null, true, false, true, false);
            Message                        = string.Empty;
        }

        #endregion

        #region Bindable Lists

        public ObservableCollection<SelectionModelBase<StockContractorTypeIds>> ContractorTypes { get; }
        public ObservableCollection<SelectionModelBase<EventIds>> Events { get; }
        public ObservableCollection<SelectionModelBase<StateIds>> States { get; }
        public ObservableCollection<SelectionModelBase<CountryIds>> Countries { get; }

        public ContractorListViewModel AvailableContractorsViewModel
        {
            get => _availableContractorsViewModel;
            set
            {
                _availableContractorsViewModel = value;
                NotifyOfPropertyChange(() => AvailableContractorsViewModel);
            }
        }

        public ContractorListViewModel PrimaryContractorsViewModel
        {
            get => _primaryContractorsViewModel;
            set
            {
                _primaryContractorsViewModel = value;
                NotifyOfPropertyChange(() => PrimaryContractorsViewModel);
            }
        }

        public ContractorListViewModel SubContractorsViewModel
        {
            get => _subContractorsViewModel;
            set
            {
                _subContractorsViewModel = value;
                NotifyOfPropertyChange(() => SubContractorsViewModel);
            }
        }


        /// <summary>
        /// Only the available-contractor list is filtered; the primary and sub lists keep all their
        /// rows. The getter turns a null backing value into an empty string, and the value is
        /// pushed to the list only when it differs from the current one.
        /// </summary>
        public string Filter
        {
            get { return string.IsNullOrEmpty(_filter) ? string.Empty : _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    NotifyOfPropertyChange(() => Filter);

                    if (AvailableContractorsViewModel != null)
                    {
                        AvailableContractorsViewModel.Filter = value;
                    }
                }
            }
        }

        /// <summary>
        /// This depends on AddMode alone, so it reads "Edit Contractor" whenever the screen is not
        /// adding, even while the edit panel is hidden. Both mode setters re-raise it.
        /// </summary>
        public string EditTitle
        {
            get { return AddMode ? "Add Contractor" : "Edit Contractor"; }
        }

        #endregion

        #region Bindable Message/Button/Contractor Properties

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }
        /// <summary>
        /// Reads "Delete" only when the available-list selection holds a saved contractor (id above
        /// zero). A selection in the primary or sub list, or no selection, reads "Remove".
        /// </summary>
        public string DeleteButtonText => (SelectedItem?.Contractor == null || SelectedItem.Contractor.ContractorId <= 0) ? "Remove" : "Delete";
        /// <summary>
        /// Takes the id and stock count from ActualSelectedContractor but chooses the verb from the
        /// available-list selection alone. Example: a primary-list contractor with StockCount 3
        /// gives "Contractor is currently assigned to 3 stock, cannot be removed". With StockCount
        /// 0 it gives "Click here to remove this Contractor from the rodeo". An available-list
        /// contractor gives "delete" and no suffix. With no saved contractor, the text asks for a
        /// selection.
        /// </summary>
        public string DeleteTooltip
        {
            get
            {
                string action = "remove";
                var item = ActualSelectedContractor;
                if (item != null && item.ContractorId > 0)
                {
                    if ((SelectedItem?.Contractor != null) && (SelectedItem.Contractor.ContractorId > 0))
                    {
                        action = "delete";
                    }

                    if (item.StockCount > 0)
                    {
                        return $"Contractor is currently assigned to {item.StockCount} stock, cannot be {action}d";
                    }

                    return $"Click here to {action} this Contractor {(action == "remove" ? "from the rodeo" : string.Empty)}";
                }

                return "Select a Contractor to Delete";
            }

        }

        /// <summary>
        /// A saved contractor is one whose ContractorId is above zero, the same test DeleteTooltip
        /// and EditTooltip use.
        /// </summary>
        public string ViewStockTooltip
        {
            get
            {
                ContractorModel item = ActualSelectedContractor;
                return item != null && item.ContractorId > 0 ? $"View this Contractor's stock for this Rodeo" : $"Select a Contractor to view their stock";
            }
        }

        /// <summary>
        /// In add mode, the Add button's tooltip describes clearing the fields rather than starting
        /// a new entry.
        /// </summary>
        public string AddTooltip => (AddMode ? "Click to clear the Contractor Fields" : "Click to start adding new Contractor entries");

        public string EditTooltip
        {
            get
            {
                ContractorModel item = ActualSelectedContractor;
                return (item != null && item.ContractorId > 0 ? "Click here to edit the selected Contractor's details" : "Select a Contractor to Edit");
            }
        }

        /// <summary>
        /// The stem plus "ed" gives "Added" or "Saved". While CanDoSave is false, the tooltip lists
        /// the requirement instead of the action.
        /// </summary>
        public string SaveTooltip => (!CanDoSave) ? $"All required fields must be specified before the Contractor can be {(AddMode ? "Add" : "Sav")}ed" : ((AddMode) ? "Click to Add the Contractor" : "Click to Save changes to the selected Contractor entry");

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        #endregion

        #region Bindable Edit Properties

        /// <summary>
        /// The Required attribute feeds the validation behind HasErrors, so each change re-raises
        /// CanDoSave and SaveTooltip. Initials follows the same pattern.
        /// </summary>
        [Required(ErrorMessage = "Contractor Name is required")]
        public string ContractorName
        {
            get => _contractorName;
            set
            {
                _contractorName = value;
                NotifyOfPropertyChange(() => ContractorName);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// Re-raises ContractorNameEnabled, because the name can be edited only in add mode while
        /// no member number is set.
        /// </summary>
        public int? MemberNumber
        {
            get => _memberNumber;
            set
            {
                _memberNumber = value;
                NotifyOfPropertyChange(() => MemberNumber);
                NotifyOfPropertyChange(() => ContractorNameEnabled);
            }
        }

        [Required(ErrorMessage = "Initials are required")]
        public string Initials
        {
            get => _initials;
            set
            {
                _initials = value;
                NotifyOfPropertyChange(() => Initials);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                NotifyOfPropertyChange(() => City);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// UpdateStockList sets this from a pool thread while the partial stock download runs, and
        /// resets it in a finally block.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        #endregion

        #region Bindable SelectedItem Properties

        /// <summary>
        /// Lists are checked in a fixed order: available first, then primary, then sub. Normally at
        /// most one list holds a selection, because the selection handler clears the others. With
        /// nothing selected, the Contractor of a new ContractorViewModel is returned, so callers
        /// still test its ContractorId against zero.
        /// </summary>
        public ContractorModel ActualSelectedContractor => (SelectedItem           ?? SelectedPrimaryContractorItem ??
                                                                 SelectedSubContractorItem ?? new ContractorViewModel()).Contractor;

        /// <summary>
        /// Has no backing field. Reads and writes pass straight through to the available list's
        /// SelectedItem. Before that list exists, the getter gives null and the setter only raises
        /// EditEnabled. The primary and sub properties below work the same way on their own lists.
        /// </summary>
        public ContractorViewModel SelectedItem
        {
            get
            {
                return AvailableContractorsViewModel == null ? null : AvailableContractorsViewModel.SelectedItem;
            }
            set
            {
                if (AvailableContractorsViewModel != null)
                {
                    AvailableContractorsViewModel.SelectedItem = value;
                }

                NotifyOfPropertyChange(() => EditEnabled);
            }
        }

        public ContractorViewModel SelectedPrimaryContractorItem
        {
            get
            {
                return PrimaryContractorsViewModel == null ? null : PrimaryContractorsViewModel.SelectedItem;
            }
            set
            {
                if (PrimaryContractorsViewModel != null)
                {
                    PrimaryContractorsViewModel.SelectedItem = value;
                }

                NotifyOfPropertyChange(() => EditEnabled);
            }
        }

        public ContractorViewModel SelectedSubContractorItem { get
                                                               {
                                                                   return SubContractorsViewModel == null ? null : SubContractorsViewModel.SelectedItem;
                                                               }
                                                               set
                                                               {
                                                                   if (SubContractorsViewModel != null)
                                                                   {
                                                                       SubContractorsViewModel.SelectedItem = value;
                                                                   }

                                                                   NotifyOfPropertyChange(() => EditEnabled);
                                                               } }

        #endregion

        #region Bindable SelectedList Entries

        public SelectionModelBase<StockContractorTypeIds> SelectedContractorType
        {
            get => _selectedContractorType;
            set
            {
                _selectedContractorType = value;
                NotifyOfPropertyChange(() => SelectedContractorType);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        public SelectionModelBase<StateIds> SelectedState
        {
            get => _selectedState;
            set
            {
                _selectedState = value;
                NotifyOfPropertyChange(() => SelectedState);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// A new country re-runs StatesFilter, so the state list keeps only that country's states
        /// plus the blank Unknown row. The refresh goes through the UI dispatcher because the view
        /// is bound to the UI. SelectedState is not reset here, so callers such as SetEditFields
        /// set the country before the state.
        /// </summary>
        public SelectionModelBase<CountryIds> SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                _selectedCountry = value;
                NotifyOfPropertyChange(() => SelectedCountry);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StateCollectionView.Refresh();
                    NotifyOfPropertyChange(() => StateCollectionView);
                });
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// HandleEventConfig sets this to false for a contractor of Unknown type. In that case the
        /// event checkboxes are left as they were.
        /// </summary>
        public bool StockVisibility
        {
            get => _stockVisibility;
            set
            {
                _stockVisibility = value;
                NotifyOfPropertyChange(() => StockVisibility);
            }
        }

        /// <summary>
        /// Performs the same refresh and notification as the SelectedCountry setter, but on the
        /// calling thread rather than through the dispatcher.
        /// </summary>
        private void RefreshStateList()
        {
            StateCollectionView.Refresh();
            NotifyOfPropertyChange(() => StateCollectionView);
        }

        /// <summary>
        /// On first read, takes the default view of States and attaches StatesFilter once. LoadInit
        /// sets the field back to null after reloading States, so the next read fetches the view
        /// again and reattaches the filter.
        /// </summary>
        public ICollectionView StateCollectionView
        {
            get
            {
                if (_stateCollectionView == null)
                {
                    _stateCollectionView = CollectionViewSource.GetDefaultView(States);
                    if (_stateCollectionView != null)
                    {
                        _stateCollectionView.Filter = StatesFilter;
                        _stateCollectionView.Refresh();
                        NotifyOfPropertyChange(() => StateCollectionView);
                    }
                }
                return _stateCollectionView;
            }
        }

        private ICollectionView _stateCollectionView;
        private ContractorListViewModel _availableContractorsViewModel;
        private ContractorListViewModel _primaryContractorsViewModel;
        private ContractorListViewModel _subContractorsViewModel;
        private bool _isLoading;

        #endregion

        #region Boolean Edit Mode Properties for Visibility

        /// <summary>
        /// Besides its own change, this re-raises every property derived from the modes, so the
        /// edit panel, the default button and the Remove button update together. ButtonText becomes
        /// "Save" while adding and "Update" otherwise.
        /// </summary>
        public bool AddMode
        {
            get => _addMode;
            set
            {
                _addMode = value;
                NotifyOfPropertyChange(() => AddMode);
                ButtonText = _addMode ? "Save" : "Update";
                NotifyOfPropertyChange(() => EditTitle);

                NotifyOfPropertyChange(() => EditSectionVisible);
                NotifyOfPropertyChange(() => CanDelete);

                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveButtonIsDefault);
                NotifyOfPropertyChange(() => RemoveButtonEnabled);
                NotifyOfPropertyChange(() => AddButtonIsDefault);
            }
        }

        /// <summary>
        /// ButtonText is still chosen from _addMode rather than _editMode, so setting EditMode
        /// while AddMode is true keeps "Save".
        /// </summary>
        public bool EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                NotifyOfPropertyChange(() => EditMode);
                ButtonText = _addMode ? "Save" : "Update";
                NotifyOfPropertyChange(() => EditTitle);

                NotifyOfPropertyChange(() => EditSectionVisible);
                NotifyOfPropertyChange(() => CanDelete);

                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveButtonIsDefault);
                NotifyOfPropertyChange(() => RemoveButtonEnabled);
                NotifyOfPropertyChange(() => AddButtonIsDefault);
            }
        }

        public bool RemoveButtonEnabled => !AddMode;

        /// <summary>
        /// A contractor picked from the member dialog in Add gets its name from the member record.
        /// Once MemberNumber has a value, the name field is disabled.
        /// </summary>
        public bool ContractorNameEnabled => AddMode && !MemberNumber.HasValue;

        public bool EditSectionVisible => AddMode || EditMode;

        /// <summary>
        /// SaveButtonIsDefault and AddButtonIsDefault are opposites, so exactly one of the two
        /// buttons is the default at any time.
        /// </summary>
        public bool SaveButtonIsDefault => EditSectionVisible;

        public bool AddButtonIsDefault => !EditSectionVisible;

        public bool AddConButtonVisible => !EditSectionVisible;

        private bool _memberNumberVisible;

        /// <summary>
        /// SetEditFields shows the member number only for contractors whose LegacyContractorID is
        /// zero or less. Add shows it after a member is found and hides it when the lookup returns
        /// none.
        /// </summary>
        public bool MemberNumberVisible
        {
            get => _memberNumberVisible;
            set
            {
                _memberNumberVisible = value;
                NotifyOfPropertyChange(() => MemberNumberVisible);
            }
        }

        #endregion

        #region Can Do Methods Control Bindability

        /// <summary>
        /// Only validation errors disable saving. The member number and duplicate checks happen
        /// inside Save, and deleting is never disabled here.
        /// </summary>
        public bool CanDoSave => !HasErrors;
        /// <summary>
        /// Viewing stock needs a contractor with at least one stock item; a StockCount of 0 keeps
        /// it disabled.
        /// </summary>
        public bool CanViewStock => ActualSelectedContractor != null && ActualSelectedContractor.StockCount > 0;
        public bool CanDelete => true;

        public bool EditEnabled => ActualSelectedContractor != null;

        #endregion

        #region Private Entity List Helper Methods

        /// <summary>
        /// Rebuilds the type list, passing IsStockContractorTypeEnabled for both predicate
        /// arguments, then preselects Primary. SetEditFields replaces that selection with Sub
        /// whenever it blanks the fields.
        /// </summary>
        private void GetContractorTypes()
        {
            ContractorTypes.Clear();
            SelectionModelBase<StockContractorTypeIds>
                .GetListForEnum(StockContractorTypeIds.Primary, IsStockContractorTypeEnabled, IsStockContractorTypeEnabled)
                .ForEach(x =>
                    {
                        ContractorTypes.Add(x);
                        }
                    );

            SelectedContractorType = ContractorTypes
                .FirstOrDefault(x => x.SelectionItem == StockContractorTypeIds.Primary);
        }


        /// <summary>
        /// Runs synchronously. Each entry keeps the event configuration id in ParentItemId, which
        /// Save links and HandleEventConfig matches, and the event id in SelectionItem, which
        /// IsDuplicate and SetEventsEnabled use. Every description starting with "Team" is shown as
        /// "Team Roping". Entries start unselected and disabled until HandleEventConfig or Add
        /// changes them.
        /// </summary>
        private void GetEventConfigurationByRodeo()
        {
            Events.Clear();

            var eventList = ContractorService.GetEventConfigurations(RodeoId);
            if (eventList.Any())
            {
                eventList
                    .Distinct()
                    .Select(x => new SelectionModelBase<EventIds>()
                    {
                        ParentItemId = x.EventConfigurationId,
                        DisplayText  = (x.Event.Description.StartsWith("Team") ? "Team Roping" : x.Event.Description),
                        SelectionItem = x.EventId,
                        IsEnabled    = false,
                        IsSelected   = false
                    }).ToList().ForEach(Events.Add);
            }
        }

        /// <summary>
        /// A blank Unknown entry goes first and is preselected; StatesFilter keeps it whatever
        /// country is chosen. Each real state stores its country id in ParentItemId, which
        /// StatesFilter and SetEditFields use to relate states to countries.
        /// </summary>
        private async Task GetStates()
        {
            States.Clear();
            States.Add(new SelectionModelBase<StateIds>()
            {
                DisplayText   = string.Empty,
                IsEnabled     = true,
                IsSelected    = true,
                SelectionItem = StateIds.Unknown
            });

            var stateList = await StateService.GetAll(null);
            if (stateList.Any())
            {
                stateList
                          .Select(x => new SelectionModelBase<StateIds>()
                          {
                              ParentItemId  = (int)x.CountryId,
                              DisplayText   = x.Description,
                              SelectionItem = x.StateId,
                              IsEnabled     = true,
                              IsSelected    = false
                          }).ToList().ForEach(States.Add);
            }

            SelectedState = States.FirstOrDefault(x => x.SelectionItem == StateIds.Unknown);
        }

        /// <summary>
        /// Preselects United_States. LoadInit loads countries before states, so the state filter
        /// already has a country when the states arrive.
        /// </summary>
        private async Task GetCountries()
        {
            Countries.Clear();
            var countryList = await CountryService.GetAll();
            if (countryList.Any())
            {
                countryList.ForEach(c =>
                {
                    Countries.Add(new SelectionModelBase<CountryIds>()
                    {
                        DisplayText   = c.Description,
                        SelectionItem = c.CountryId,
                        IsEnabled     = true,
                        IsSelected    = false
                    });
                });
            }

            SelectedCountry = Countries.FirstOrDefault(c => c.SelectionItem == CountryIds.United_States);
        }

        #endregion

        #region Generic Helper Methods

        /// <summary>
        /// Primary, Co and Sub give true. Any other value, such as Unknown, falls through the
        /// switch and gives false.
        /// </summary>
        private static bool IsStockContractorTypeEnabled(StockContractorTypeIds item)
        {
            bool enabled = false;

            switch (item)
            {
                case StockContractorTypeIds.Primary:
                case StockContractorTypeIds.Co:
                case StockContractorTypeIds.Sub:
                    enabled = true;
                    break;
            }

            return enabled;
        }

        /// <summary>
        /// Handles three cases. A contractor copies its values into the edit fields; null with
        /// clearIfNull blanks the fields to their defaults; null without clearIfNull changes no
        /// field. In every case Message is cleared and the dependent button and tooltip properties
        /// are re-raised. The method always returns true.
        /// </summary>
        private bool SetEditFields(ContractorModel item, bool clearIfNull, bool setAddModeIfNull, bool clearMessage, bool setModeOnEdit)
        {
            Message = string.Empty;
            if (item != null)
            {
                Initials               = item.Initials.SafeTrim();
                ContractorName         = item.Name.SafeTrim();
                MemberNumberVisible    = item.LegacyContractorID <= 0;
                City                   = item.City.SafeTrim();
                MemberNumber           = item.MemberNumber;
                SelectedContractorType = ContractorTypes.FirstOrDefault(x => x.SelectionItem == item.ContractorType);

                // The country is derived from the contractor's state, so the filtered state list
                // already contains that state when SelectedState is set. A state id missing from
                // States falls back to the United States and leaves SelectedState null.
                var selState = States.FirstOrDefault(x => x.SelectionItem == item.StateId);
                if (selState != null)
                {
                    SelectedCountry = Countries.FirstOrDefault(x => (int) x.SelectionItem == selState.ParentItemId);
                }
                else
                {
                    SelectedCountry = Countries.FirstOrDefault(x => (int)x.SelectionItem == (int) CountryIds.United_States);
                }
                SelectedState =
                    States.FirstOrDefault(x => x.SelectionItem == item.StateId);
                // setModeOnEdit switches to edit mode. Without it the modes stay as they are, and
                // ButtonText follows the current AddMode.
                if (setModeOnEdit)
                {
                    AddMode  = false;
                    EditMode = true;
                }

                ButtonText = AddMode ? "Save" : "Update";
            }
            else if (clearIfNull)
            {
                Initials               = string.Empty;
                ContractorName         = string.Empty;
                City                   = string.Empty;
                MemberNumber           = default(int?);
                // Blanked fields default to the Sub type, the United States and the blank Unknown
                // state.
                SelectedContractorType = ContractorTypes.FirstOrDefault(x => x.SelectionItem == StockContractorTypeIds.Sub);
                SelectedCountry        = Countries.FirstOrDefault(x => (int)x.SelectionItem == (int)CountryIds.United_States);
                SelectedState          = States.FirstOrDefault(x => x.SelectionItem == StateIds.Unknown);
                // setAddModeIfNull true starts add mode. False only clears EditMode and leaves
                // AddMode as it was, which Add relies on to keep add mode on.
                if (setAddModeIfNull)
                {
                    AddMode    = true;
                    ButtonText = "Save";
                }
                else
                {
                    EditMode = false;
                }
            }

            NotifyOfPropertyChange(() => CanDoSave);
            NotifyOfPropertyChange(() => CanDoSave);
            NotifyOfPropertyChange(() => CanDelete);
            NotifyOfPropertyChange(() => SaveTooltip);
            NotifyOfPropertyChange(() => AddTooltip);
            NotifyOfPropertyChange(() => DeleteTooltip);
            NotifyOfPropertyChange(() => DeleteButtonText);
            NotifyOfPropertyChange(() => ViewStockTooltip);
            NotifyOfPropertyChange(() => CanViewStock);
            NotifyOfPropertyChange(() => EditSectionVisible);
            NotifyOfPropertyChange(() => SaveButtonIsDefault);
            NotifyOfPropertyChange(() => AddConButtonVisible);
            NotifyOfPropertyChange(() => AddButtonIsDefault);

            return true;
        }

        /// <summary>
        /// Example: with the United States selected, a state whose ParentItemId is another
        /// country's id is hidden, while the blank Unknown row always stays. With no country
        /// selected, every state shows. The cast assumes every item in the view is a
        /// SelectionModelBase&lt;StateIds&gt;.
        /// </summary>
        private bool StatesFilter(object obj)
        {
            bool show = true;
            var model = obj as SelectionModelBase<StateIds>;
            if (model.SelectionItem == StateIds.Unknown)
            {
                show = true;
            } else
            {
                if (SelectedCountry != null)
                {
                    show = (int)SelectedCountry.SelectionItem == model.ParentItemId;
                }
            }

            return show;

        }


        /// <summary>
        /// Asks FocusManager to focus the field bound to ContractorName, so the user can type
        /// straight away after Add, Edit or a successful add. Always returns true.
        /// </summary>
        private bool SetEditFocus()
        {
            FocusManager.SetFocus(this, () => ContractorName);

            return true;
        }

        #endregion



        #region Load, Save, and Action Methods

        /// <summary>
        /// The rodeo seen by the last LoadInit call. It is compared by RodeoId with ActiveRodeo to
        /// tell whether the event list must be rebuilt.
        /// </summary>
        private Rodeo activeRodeo { get; set; }

        /// <summary>
        /// Event configurations load only once per rodeo, while countries, states and contractor
        /// types reload on every call. Countries come before states so SelectedCountry is already
        /// set when the states are added. The list reload at the end also resets both modes and the
        /// edit fields. Always returns true.
        /// </summary>
        public async Task<bool> LoadInit()
        {
            // Someone changed the rodeo, blow away the loaded events
            if (activeRodeo == null || activeRodeo.RodeoId != ActiveRodeo.RodeoId)
            {
                loaded = false;
            }

            activeRodeo = ActiveRodeo;
            if (!loaded)
            {
                loaded = true;
                GetEventConfigurationByRodeo();
            }

            await GetCountries();
            await GetStates();
            GetContractorTypes();
            // Dropping the cached view makes the next read of StateCollectionView fetch the view
            // for the reloaded States and reattach StatesFilter before the refresh.
            _stateCollectionView = null;
            StateCollectionView.Refresh();
            Handle(new ContractorListChangedEvent(StockContractorTypeIds.Unknown));
            return true;
        }

        /// <summary>
        /// Passes no override, so the contractor type comes from the SelectedContractorType combo
        /// box.
        /// </summary>
        public Task Save()
        {
            return Save(null);
        }

        /// <summary>
        /// Compares initials case-insensitively after trimming, across all three lists. In add mode
        /// a match counts only when none of the checked events is timed; All on an empty set is
        /// true, so no checked event also counts. In edit mode any other contractor with the same
        /// initials counts, whatever events are checked. Example: adding "jd " with only riding
        /// events checked matches an existing "JD"; with a timed event checked it does not.
        /// </summary>
        private bool IsDuplicate(ContractorModel contractor)
        {
            var eventList = Events.Where(x => x.IsSelected);
            List<EventIds> events = new List<EventIds>();
            foreach (var e in eventList)
            {
                events.Add(e.SelectionItem);
            }

            bool allStockEvents = EventService.GetList(events).All(x => x.EventType != EventType.Timed);

            Func<ContractorViewModel, bool> func = c => (c.Contractor.Initials.ToLower().SafeTrim() == contractor.Initials.ToLower().SafeTrim() &  allStockEvents);


            if (!AddMode)
            {
                func = c => ((c.Contractor.Initials.ToLower().SafeTrim() == contractor.Initials.ToLower().SafeTrim())
                           && (c.Contractor.ContractorId != contractor.ContractorId));
            }

            return AvailableContractorsViewModel.Contractors.Any(func) ||
                   PrimaryContractorsViewModel.Contractors.Any(func) ||
                   SubContractorsViewModel.Contractors.Any(func);

        }

        /// <summary>
        /// Compares whole names with an invariant, case-insensitive comparison, without trimming
        /// the stored names. In edit mode the contractor's own id is excluded. Save acts on the
        /// result only in add mode.
        /// </summary>
        private bool IsDuplicateName(ContractorModel contractor)
        {
            var func = new Func<ContractorViewModel, bool>(c => c.Contractor.Name.Equals(contractor.Name, StringComparison.InvariantCultureIgnoreCase));

            if (!AddMode)
            {
                func = c => c.Contractor.Name.Equals(contractor.Name, StringComparison.InvariantCultureIgnoreCase) &&
                            c.Contractor.ContractorId != contractor.ContractorId;
            }

            return AvailableContractorsViewModel.Contractors.Any(func) ||
                   PrimaryContractorsViewModel.Contractors.Any(func) ||
                   SubContractorsViewModel.Contractors.Any(func);
        }

        private string _contractorName;
        private int? _memberNumber;
        private string _initials;
        private string _city;
        private SelectionModelBase<StockContractorTypeIds> _selectedContractorType;
        private SelectionModelBase<StateIds> _selectedState;
        private SelectionModelBase<CountryIds> _selectedCountry;
        /// <summary>
        /// LoadInit clears this when the rodeo id changes, so the event list is rebuilt for the new
        /// rodeo.
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// Checks run in this order: validation errors first, then a member number. The member
        /// number may be absent only when the selected contractor already has a LegacyContractorID
        /// above zero, or in add mode, where a manual add is confirmed with the user. Duplicate
        /// initials and names are checked only in add mode.
        /// </summary>
        public async Task Save(StockContractorTypeIds? contractorTypeOverride)
        {

            Message = string.Empty;
            if (HasErrors)
            {
                AddMessage(MessageType.Error, Error);
            }
            else if (!CanDoSave)
            {
                AddMessage(MessageType.Error, $"Please specify all required fields in order to {(AddMode ? "Save" : "Update")} the Contractor");
            }
            else if ((!MemberNumber.HasValue || MemberNumber.Value <= 0) && (ActualSelectedContractor == null || ActualSelectedContractor.LegacyContractorID <= 0) && !(AddMode && !MemberNumber.HasValue))
            {
                // Worked cases. Adding with no member number passes this check, and the manual-add
                // confirmation below follows. Adding with member number 0 fails unless the
                // resolved contractor has a LegacyContractorID above zero. Editing with no number
                // passes only under that same legacy condition.
                AddMessage(MessageType.Error, $"The Member Number must exist in order to {(AddMode ? "Save" : "Update")} the Contractor");
            }
            else
            {
                try
                {
                    // The selected contractor's own model object is modified, not a copy, because
                    // ContractorModel is a reference type here.
                    ContractorModel item = ActualSelectedContractor ?? new ContractorModel();

                    item.RodeoId       = RodeoId;
                    item.Name          = ContractorName.SafeTrim();
                    item.Initials      = Initials.SafeTrim();
                    item.City          = City.SafeTrim();
                    item.MemberNumber  = MemberNumber;
                    item.StateId       = SelectedState?.SelectionItem ?? StateIds.Unknown;
                    // An override passed by the caller wins over the combo box. With neither, the
                    // type is Unknown.
                    item.ContractorType = contractorTypeOverride ?? ((SelectedContractorType == null) ? StockContractorTypeIds.Unknown : SelectedContractorType.SelectionItem);

                    if (!MemberNumber.HasValue && AddMode)
                    {
                        // this is a manual add, warn them before continuing
                        if (!ShowOkCancel("Stock Contractor Warning", "Adding a contractor manually could result in inconsistent data and stock stats reporting.  Are you sure you need to do this?"))
                        {
                            return;
                        }
                    }


                    // IsDuplicate is evaluated before AddMode is tested. In edit mode both
                    // duplicate results are ignored.
                    if (IsDuplicate(item) && AddMode)
                    {
                        AddMessage(MessageType.Error, $"There is already a timed event sub-contractor with that name and initials '{item.Initials}.' You can use that contractor by dragging them in to the Sub Contractor section of this page.");
                        return;
                    }

                    if (IsDuplicateName(item) && AddMode)
                    {
                        AddMessage(MessageType.Error, $"A contractor with the name '{item.Name}' already exists.");
                        return;
                    }

                    // The id returned by AddOrUpdate is stored on the item before Success is
                    // checked. On success, the contractor is attached to the rodeo with its type,
                    // then linked to the ParentItemId (event configuration id) of each checked
                    // event.
                    var result = await ContractorService.AddOrUpdate(item);
                    item.ContractorId = result.Result;

                    if (result.Success)
                    {
                        result = await ContractorService.AddToRodeo(item.ContractorId, RodeoId, item.ContractorType);

                        if (result.Success)
                        {
                            // update the event list
                            var events = Events.Where(w => w.IsSelected).Select(s => s.ParentItemId).ToList();
                            var r1 = await ContractorService.SetEventConfigurationLinks(item.ContractorId, RodeoId, events);

                            // LoadData reloads the lists through the ContractorListChangedEvent
                            // handler, which sets AddMode to false. The flag is therefore copied
                            // first, to decide whether to refocus the name field for the next
                            // entry.
                            bool mode = AddMode;
                            AddMessage(MessageType.Success, $"{item.Name.SafeTrim()} {(AddMode ? "Save" : "Update")}d successfully");

                            LoadData(!mode, false);
                            if (mode)
                            {
                                SetEditFocus();
                            }
                        }
                        else
                        {
                            AddMessage(MessageType.Error, $"Error {(AddMode ? "Sav" : "Update")}ing Contractor: {result.Message.SafeTrim()}");
                        }
                    }
                    else
                    {
                        AddMessage(MessageType.Error, $"Error {(AddMode ? "Sav" : "Update")}ing Contractor: {result.Message.SafeTrim()}");
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged with the rodeo id, then shown to the user. Nothing is
                    // rethrown.
                    LoggerService.Instance.Error(LogTaskType.ContractorMaintenance, ex, $"Error attempting to {(AddMode ? "Save" : "Update")} Contractor: {ex.Message}", RodeoId, null);
                    AddMessage(MessageType.Error, $"Error attempting to {(AddMode ? "Save" : "Update")} Contractor: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Performs the same reset as Initialize, except that Title is left unchanged.
        /// </summary>
        public void Cancel()
        {
            SelectedItem                   = null;
            SelectedPrimaryContractorItem  = null;
            SelectedSubContractorItem      = null;
            AddMode  = false;
            EditMode = false;
            SetEditFields(null, true, false, true, false);
        }

        /// <summary>
        /// Opens add mode with blank fields and all events unchecked, then offers a member picker.
        /// A chosen member fills the name, number and initials; a cancelled dialog leaves the blank
        /// form for a manual add.
        /// </summary>
        public async Task Add()
        {
            AddMode = true;

            // AddMode was just set to true, so activateEvents is true and SetEditFields receives
            // false for setAddModeIfNull. The fields are blanked and only EditMode is cleared,
            // which leaves add mode on.
            var activateEvents = AddMode;
            EditMode                       = false;
            SelectedItem                   = null;
            SelectedPrimaryContractorItem  = null;
            SelectedSubContractorItem      = null;
            SetEditFields(null, true, !activateEvents, true, true);

            SetEditFocus();

            Events.ToList().ForEach(x => x.IsSelected = false);

            // With both flags false, riding events and every other non-timed event are disabled,
            // and only timed events can be checked.
            SetEventsEnabled(false, false);

            // The member picker is shown inside a DialogViewModel, with ShowAll off and the
            // personnel type set to Stock.
            var vm = IoC.Get<ContestantAddViewModel>();


            var dialog = IoC.Get<DialogViewModel>();

            vm.ShowAll      = false;
            dialog.Content  = vm;
            dialog.Title    = vm.Title;
            vm.SubTitle     = "Add Stock Contractor";
            vm.ContractPersonnelTypeId = ContractPersonnelTypeIds.Stock;

            // Only a confirmed dialog with a chosen contestant fills the fields. Otherwise the
            // blank add form remains, and Save later asks the user to confirm a manual add.
            if (WindowManager.ShowDialog(dialog) == true && vm.SelectedContestant != null)
            {
                try
                {
                    // The member is looked up by number for the active rodeo. If none exists, the
                    // member master record found by MemberId is added as a member of that rodeo
                    // and used instead.
                    Member selectedMember = await ContestantService.GetJalranorMemberByNumber(ActiveRodeoID.Value, vm.SelectedContestant.MemberNumber);
                    if (selectedMember == null)
                    {
                        var mm = await ContestantService.GetMemberMaster(vm.SelectedContestant.MemberId.Value);
                        // Now we need to add a Member
                        if (mm != null)
                        {
                            selectedMember = await ContestantService.AddMemberMasterAsMember(mm, ActiveRodeoID.Value);
                        }
                    }

                    if (selectedMember != null)
                    {
                        // Fill in fields
                        ContractorName = selectedMember.GetName();
                        MemberNumber   = selectedMember.MemberNumber;
                        // Initials are the first letters of the first and last names; for example,
                        // "Ann" and "Lee" give "AL". A null name part contributes nothing.
                        Initials = $"{selectedMember.FirstName?.Substring(0, 1)}{selectedMember.LastName?.Substring(0, 1)}";
                        MemberNumberVisible = true;

                    }
                    else
                    {
                        MemberNumberVisible = false;
                    }
                }
                catch (Exception ex)
                {
                    // The innermost exception is logged, then the original exception is rethrown
                    // to the caller.
                    LoggerService.Instance.Error(ex.GetInnermostException(), null);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads the resolved selection into the fields in edit mode. With nothing selected,
        /// whatever ActualSelectedContractor falls back to is loaded, or the fields are blanked if
        /// that is null.
        /// </summary>
        public void Edit()
        {
            EditMode = true;
            AddMode  = false;
            SetEditFields(ActualSelectedContractor, true, false, true, true);
            SetEditFocus();
        }

        /// <summary>
        /// Uses the same list order as ActualSelectedContractor. The available list's Delete
        /// receives true, and the two rodeo lists receive false.
        /// </summary>
        public async Task Delete()
        {
            if (SelectedItem != null && SelectedItem.Contractor != null)
            {
                await AvailableContractorsViewModel.Delete(true);
            }
            else if (SelectedPrimaryContractorItem != null && SelectedPrimaryContractorItem.Contractor != null)
            {
                await PrimaryContractorsViewModel.Delete(false);
            }
            else if (SelectedSubContractorItem != null && SelectedSubContractorItem.Contractor != null)
            {
                await SubContractorsViewModel.Delete(false);
            }
            else
            {
                AddMessage(MessageType.Error, "Please select a Contractor to delete");
            }
        }

        public void Done()
        {
            // This helps to prevent a weird Canceled state
            Message = string.Empty;
            GoHome();
        }

        /// <summary>
        /// The stock screen's data is updated, and ReturnToContractor is set on it, before
        /// ChangeView shows it.
        /// </summary>
        public async Task StockMaintenance()
        {
            var viewModel = IoC.Get<StockMaintenanceViewModel>();

            await viewModel.UpdateData(true, false);
            viewModel.ReturnToContractor = true;
            ChangeView(viewModel);
        }

        /// <summary>
        /// Refuses to continue while any rodeo contractor has no event assigned. Otherwise new
        /// contractor ids go to the server first and the returned ids are stored locally. Stock and
        /// turnouts are then downloaded for the rodeo's ZensavanRodeoId.
        /// </summary>
        public async Task UpdateStockList()
        {
            Message = string.Empty;

            // If any contractor is unattached, the method returns before anything is sent to the
            // server or downloaded.
            var unattachedContractors = await RodeoService.GetUnattchedContractors(RodeoId);
            if (unattachedContractors.Any())
            {
                Message = "There are Stock Contractors that do not have an event assigned.  Either remove them from the rodeo, or assign them to an event.";
                return;
            }

            var newStockContractorIds = await RodeoService.GetNewStockContractorIds(RodeoId);
            // The post happens only when there are new ids. If it fails, no local ids are updated,
            // but the download below still runs.
            if (newStockContractorIds != null && newStockContractorIds.Count() > 0)
            {
                // Send all the Contractor ids to the server
                var response = await RodeoService.PostStockContractorIds(ActiveRodeo.ZensavanRodeoId, newStockContractorIds, ApplicationState.UserName);
                if (response.Success)
                {
                    // Update all these newly created contractors with their ZENSAVAN IDs
                    // - Turnouts and stock will be attached to this contractor as we update them
                    if (response.Result != null && response.Result.Count > 0)
                    {
                        foreach (var rsci in response.Result)
                        {
                            // Each returned pair passes its Key and Value, together with the rodeo
                            // id, to UpdateRodeoStockContractorZensavanId.
                            await ContractorService.UpdateRodeoStockContractorZensavanId(RodeoId, rsci.Key, rsci.Value);
                        }
                    }
                }
            }

            List<DownloadType> downloaders = new List<DownloadType> ();
            DownloadType downloader;
            // Parse is OK here
            Enum.TryParse(DownloadType.PartialStock.ToString(), out downloader);
            // Parsing the name of PartialStock gives PartialStock back, so the list holds exactly
            // one download type.
            downloaders.Add(downloader);

            // Can't just await because we don't want to lock down the UI
            await Task.Run(async () =>
                           {
                               // IsLoading and Message are set from a pool thread here. On an
                               // exception the error is shown and logged, then rethrown out of
                               // UpdateStockList, and IsLoading is set back to false either way.
                               IsLoading = true;
                               try
                               {
                                   var result = await DownloadRunner.RunAsync(ActiveRodeo.ZensavanRodeoId, DateTime.MinValue, downloaders);
                                   if (!result.Success)
                                   {
                                       LoggerService.Instance.Log(LogLevel.Error, LogTaskType.Download, $"Error calling service for downloading new Turnouts: {result.ErrorMessage.SafeTrim()}", "TurnoutsAndTradesListView", string.Empty, null, string.Empty, RodeoId);
                                       Message = result.ErrorMessage;
                                   }
                               }
                               catch (Exception e)
                               {
                                   Message = $"{e.Message}\r\n{e.InnerException?.Message ?? ""}";
                                   LoggerService.Instance.Log(LogLevel.Fatal, e, $"Error calling service for downloading new Turnouts: {e.Message.SafeTrim()}\r\n{e.InnerException?.Message ?? ""}", null, RodeoId);
                                   throw;
                               }
                               finally
                               {
                                   IsLoading = false;
                               }
                           }
                          );
        }

        /// <summary>
        /// Uses the same list order as Delete. Each list shows the stock for its own selected row.
        /// </summary>
        public async Task ViewStock()
        {
            if (SelectedItem?.Contractor != null)
            {
                await AvailableContractorsViewModel.ContextMenuShowStock(SelectedItem);
            }
            else if (SelectedPrimaryContractorItem?.Contractor != null)
            {
                await PrimaryContractorsViewModel.ContextMenuShowStock(SelectedPrimaryContractorItem);
            }
            else if (SelectedSubContractorItem?.Contractor != null)
            {
                await SubContractorsViewModel.ContextMenuShowStock(SelectedSubContractorItem);
            }
            else
            {
                AddMessage(MessageType.Error, "Please select a Contractor to view their Stock");
            }
        }

        /// <summary>
        /// Clearing Filter also clears the available list's filter through the Filter setter, but
        /// only when the filter was not already empty.
        /// </summary>
        public void ResetSearch()
        {
            Filter  = string.Empty;
            Message = string.Empty;
        }

        /// <summary>
        /// The list reload at the end resets both modes and blanks the fields whatever clearMode
        /// is. Always returns true.
        /// </summary>
        public bool LoadData(bool clearMode, bool clearMessage)
        {
            if (clearMode)
            {
                AddMode = false;
                EditMode = false;
            }
            SetEditFields(null, true, false, clearMessage, false);
            Handle(new ContractorListChangedEvent(StockContractorTypeIds.Unknown));

            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only the search and message are cleared here. The event list is rebuilt on the next
        /// LoadInit call, which sees the new rodeo id.
        /// </summary>
        public void Handle(RodeoChangedEvent message)
        {
            ResetSearch();
        }

        /// <summary>
        /// Ignores the payload and always reloads all three lists, first fetching the in-rodeo and
        /// not-in-rodeo contractors on the calling thread.
        /// </summary>
        public void Handle(ContractorListChangedEvent message)
        {
            var list = (ContractorService.GetListForRodeo(RodeoId) ?? new List<ContractorModel>()).ToList();
            var notInRodeoList = (ContractorService.GetListNotInRodeo(RodeoId) ?? new List<ContractorModel>()).ToList();

            if (AvailableContractorsViewModel != null)
            {
                // TakeData runs on the UI dispatcher because the lists' collections are bound to
                // the view.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AvailableContractorsViewModel.TakeData(notInRodeoList);
                    NotifyOfPropertyChange(() => AvailableContractorsViewModel);
                });
            }

            if (PrimaryContractorsViewModel != null)
            {
                Application.Current.Dispatcher.Invoke(()=>
                {
                    PrimaryContractorsViewModel.TakeData(list.Where(x => x.ContractorType == StockContractorTypeIds.Primary).ToList());
                    NotifyOfPropertyChange(() => PrimaryContractorsViewModel);
                });

            }

            if (SubContractorsViewModel != null)
            {
                Application.Current.Dispatcher.Invoke(()=> {
                    // The sub list receives Sub and Co contractors. In-rodeo contractors of any
                    // other type appear in neither rodeo list.
                    SubContractorsViewModel.TakeData(list.Where(x => x.ContractorType == StockContractorTypeIds.Sub || x.ContractorType == StockContractorTypeIds.Co)
                                                                .ToList());
                    NotifyOfPropertyChange(() => SubContractorsViewModel);
                });
            }

            // Every reload ends with neither mode and blank fields, so a reload during an edit
            // discards any unsaved field values.
            AddMode = false;
            EditMode = false;
            SetEditFields(null, true, false, false, false);
        }


        /// <summary>
        /// Checks the events in which the contractor has active rodeo stock, matched on event
        /// configuration id, and enables checkboxes per SetEventsEnabled. A contractor of Unknown
        /// type hides the stock section and leaves the checkboxes as they were.
        /// </summary>
        public async Task HandleEventConfig(ContractorModel contractor)
        {
            StockVisibility = contractor.ContractorType != StockContractorTypeIds.Unknown;
            if (StockVisibility)
            {
                Events.ToList().ForEach(x => x.IsSelected = false);

                var contractorRodeoStock = await 
                    RodeoStockContractorEventConfigurationService.GetActiveEventRodeoStockByContractor(contractor, RodeoId);

                Events
                    .Where(e => contractorRodeoStock.Any(c => c.EventConfigurationId == e.ParentItemId))
                    .ToList().ForEach(x => x.IsSelected = true);

                // Example: a contractor with LegacyContractorID 7 that is not on a Zensavan rodeo
                // gets its riding events disabled and all other events enabled. The same
                // contractor on a Zensavan rodeo can change every event.
                SetEventsEnabled(contractor.LegacyContractorID > 0, contractor.IsOnZensavanRodeo);
            }

        }

        /// <summary>
        /// Stock events are enabled only when both flags are true. Any other event is enabled when
        /// changes are allowed or when it is a timed event. Example: a contractor with
        /// LegacyContractorID 0 gets its timed events enabled and its stock events disabled,
        /// whatever isOnZensavanRodeo is.
        /// </summary>
        private void SetEventsEnabled(bool allowCheckChange, bool isOnZensavanRodeo)
        {
            Events.ToList().ForEach(x => x.IsEnabled = LegacyUtil.GetEventType(x.SelectionItem) == EventType.Riding ? allowCheckChange && isOnZensavanRodeo : 
                                                       (allowCheckChange || LegacyUtil.GetEventType(x.SelectionItem) == EventType.Timed));
        }

        /// <summary>
        /// Primary and sub rows load into edit mode together with their event checkboxes. A row
        /// from the available list, which is not yet in the rodeo, or a null source blanks the
        /// fields instead. The source list's SelectedItem is read directly after the other lists
        /// are cleared.
        /// </summary>
        public async Task Handle(ContractorListItemSelectedEvent message)
        {
            // Make sure only one DataGrid has a selected contractor
            if (message != null && message.Payload != null)
            {
                // First make sure that we've wiped out all the selections from all but the selected dataGrid and contractor
                if (message.Payload.SourceViewModel != PrimaryContractorsViewModel && PrimaryContractorsViewModel != null)
                {
                    PrimaryContractorsViewModel.SelectedItem = null;
                }

                if (message.Payload.SourceViewModel != SubContractorsViewModel && SubContractorsViewModel != null)
                {
                    SubContractorsViewModel.SelectedItem = null;
                }

                if (message.Payload.SourceViewModel != AvailableContractorsViewModel && AvailableContractorsViewModel != null)
                {
                    AvailableContractorsViewModel.SelectedItem = null;
                }

                if (message.Payload.SourceViewModel != null)
                {
                    if (message.Payload.SourceViewModel == PrimaryContractorsViewModel)
                    {

                        // setModeOnEdit true switches the panel into edit mode for the picked
                        // contractor.
                        SetEditFields(PrimaryContractorsViewModel.SelectedItem.Contractor, true, false, false, true);
                        await HandleEventConfig(PrimaryContractorsViewModel.SelectedItem.Contractor);
                    }
                    else if (message.Payload.SourceViewModel == SubContractorsViewModel)
                    {
                        SetEditFields(SubContractorsViewModel.SelectedItem.Contractor, true, false, false, true);
                        await HandleEventConfig(SubContractorsViewModel.SelectedItem.Contractor);
                    }
                    else
                    {
                        SetEditFields(null, true, false, true, true);
                    }
                }
                else
                {
                    SetEditFields(null, true, false, true, true);
                }
            }

        }

        /// <summary>
        /// Only non-blank payloads are shown, and always as success messages.
        /// </summary>
        public void Handle(ContractorListMessageEvent message)
        {
            if (message != null && !string.IsNullOrWhiteSpace(message.Payload))
            {
                AddMessage(MessageType.Success, message.Payload);
            }
        }

        public void Handle(ContractorDragStatusEvent message)
        {
            // This is only used in the context of a drop action, cancel edit mode if contractor gets dragged when in edit mode.
            if (message.Payload)
            {
                // The chained assignment sets AddMode first, then EditMode, both to false, and
                // each raises its full set of notifications.
                EditMode = AddMode = false;
            }
        }

        #endregion

        #region Overides

        /// <summary>
        /// Each activation resets the screen through Initialize and reloads it through LoadInit.
        /// LoadInit's task is not awaited, so base.OnActivate runs once LoadInit reaches its first
        /// incomplete await, and the loading finishes afterwards.
        /// </summary>
        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            // Setup and Initialize Data Access
            Initialize();
            LoadInit();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        #endregion
    }
}
