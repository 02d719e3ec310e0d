/*
 * Runs the stock maintenance screen for the events picked in the shared event/competition
 * selector: it lists the stock for those events in a filterable grid, edits or adds one stock at a
 * time, and deletes one, several or all rows. A competition change arrives through Handle, which
 * reloads contractors and calls UpdateData; UpdateData replaces StockListForRodeo and sets
 * StockCollectionView to null so its getter rebuilds the filtered, numbered view on the next read.
 * Grid selection flows through SelectedRowsChangedHandler into SelectedItems, then
 * HandleNewSelection, which sets SelectedItem and ActiveModificationMode and copies the row into
 * the edit fields through SetEditStockFields. Save validates on the UI side, then hands a SaveData
 * to SaveBackground, whose SaveResponse is applied by SaveBackgroundCompleted. LoadInit must fill
 * the contractor and combo-box lists before a row is shown, because SetEditStockFields looks its
 * values up in those lists.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
// The stock the services hand out, not the web API's model of the same name in Common.Models.
using StockModel = Jalranor.SecretarySystem.Services.Models.StockModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Validation state (HasErrors, Error) and helpers such as ActiveRodeoID, ShowMessage,
    /// AddMessage, RunInBackground and ChangeView are inherited members. The screen also receives
    /// EventCompetitionChangedEvent through Handle once it is subscribed to the event aggregator.
    /// </summary>
    public class StockMaintenanceViewModel : ValidatingScreen<StockMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>
    {
        public IUserSettingService UserSettingService { get; set; }

        private IStockService StockService { get; }
        private IContractorService ContractorService { get; }
        private IWindowManager WindowManager { get; set; }

        /// <summary>
        /// When any selected event is in this list, IsRoughStockEvent is true and AddStock opens
        /// the contractors' master-list dialog instead of the edit fields.
        /// </summary>
        List<EventIds> roughStockIds = new List<EventIds>() { EventIds.GoatTying, EventIds.BR, EventIds.TRHL };

        private string _message;
        private ModifyMode _modMode;
        private ScreenMode _Mode;
        private string _buttonText;
        private string _screenTagBrandLabel;
        private bool _enterContractorLater;
        private string _filter;
        private ICollection<StockModel> _stockListForRodeo;
        private ICollection<ContractorModel> _contractors;

        private StockModel _selectedItem;
        private SelectionModelBase<DeliveryType> _selectedDeliveryType;
        private SelectionModelBase<AnimalTypeIds> _selectedAnimalType;
        private SelectionModelBase<StockInspectedStatus> _selectedInspectedStatus;
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        private ContractorModel _selectedContractor;
        private ContractorModel _addSelectedContractor;
        private ContractorModel _selectedAllContractor;
        private string _stockBrand;
        private string _stockName;
        private string _tagNumber;
        private bool _editBrand;
        private bool _isDeleting;
        private bool _isLoading;
        private bool _displayDeleteSelectedButton;

        private bool _returnToDraw;
        private bool _returnToContractor;
        private bool _showAllStock;

        private ICollectionView _stockCollectionView;

        private string _alertText;
        private string _alertTextStyle;

        /// <summary>
        /// The combo-box collections are created before SetEditStockFields runs, because that call
        /// searches DeliveryTypes and InspectedStatusTypes. Those lists are still empty at this
        /// point, so the selected delivery type and inspected status stay null until LoadInit fills
        /// them. Contractors remains null here, which is harmless only because a null stock is
        /// passed.
        /// </summary>
        public StockMaintenanceViewModel(IStockService stockService, IContractorService contractorService, IUserSettingService userSettingService, IWindowManager windowManager)
        {
            this.StockService = stockService;
            this.ContractorService = contractorService;
            this.UserSettingService = userSettingService;
            EventAggregator.Subscribe(this);
            WindowManager = windowManager;

            Events = new ObservableCollection<SelectionModelBase<EventIds>>();
            DeliveryTypes = new ObservableCollection<SelectionModelBase<DeliveryType>>();
            AnimalTypes = new ObservableCollection<SelectionModelBase<AnimalTypeIds>>();
            InspectedStatusTypes = new ObservableCollection<SelectionModelBase<StockInspectedStatus>>();

            this.SelectedItems = new ObservableCollection<StockModel>();

            Title = "Stock Maintenance";

            // Assigning through the property, not the field, also raises the notifications for
            // every value derived from the selector (see NotifyCompetitionEventProperties).
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            IsDeleting = false;
            SelectedItem = null;
            EditBrand = false;
            this.Mode = ScreenMode.View;
            this.ActiveModificationMode = ModifyMode.None;
            SetEditStockFields(null, false, true);
        }

        #region Properties

        #region General Properties

        /// <summary>
        /// CheckMoveUpDown ignores arrow keys while this is true, so the grid is not navigated
        /// while rows are being removed and reloaded.
        /// </summary>
        public bool IsDeleting
        {
            get { return _isDeleting; }
            set
            {
                _isDeleting = value;

                NotifyOfPropertyChange(() => IsDeleting);
            }
        }

        public bool IsLoading
        {
            // UpdateData sets this to true. It is cleared when a load returns nothing, and on
            // every read of StockCollectionView, which is the point at which the grid has the
            // data.
            get { return _isLoading; }
            set
            {
                _isLoading = value;

                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        /// <summary>
        /// HandleNewSelection sets this to true only when more than one row is selected and at
        /// least one of them is not attached to the rodeo.
        /// </summary>
        public bool DisplayDeleteSelectedButton
        {
            get { return _displayDeleteSelectedButton; }
            set
            {
                _displayDeleteSelectedButton = value;

                NotifyOfPropertyChange(() => DisplayDeleteSelectedButton);
            }
        }

        public bool ReturnToDraw
        {
            get { return _returnToDraw; }
            set
            {
                _returnToContractor = true;
                _returnToDraw = value;
            }
        }

        /// <summary>
        /// Setting this also clears the draw flag. Done() checks ReturnToDraw before
        /// ReturnToContractor, so clearing it here sends Done() to the contractor screen.
        /// </summary>
        public bool ReturnToContractor
        {
            get { return _returnToContractor; }
            set
            {
                _returnToContractor = value;
                _returnToDraw = false;
            }
        }

        #endregion General Properties

        #region Observable Collections (for combo boxes)

        public ObservableCollection<SelectionModelBase<EventIds>> Events { get; }

        public ObservableCollection<SelectionModelBase<DeliveryType>> DeliveryTypes { get; }
        public ObservableCollection<SelectionModelBase<AnimalTypeIds>> AnimalTypes { get; }
        public ObservableCollection<SelectionModelBase<StockInspectedStatus>> InspectedStatusTypes { get; }

        /// <summary>
        /// GetContractors replaces this list as a whole. SetEditStockFields looks up a row's
        /// contractor in it by ContractorId, so a contractor missing from it leaves
        /// SelectedContractor null.
        /// </summary>
        public ICollection<ContractorModel> Contractors
        {
            get { return _contractors; }
            set
            {
                _contractors = value;
                NotifyOfPropertyChange(() => Contractors);
            }
        }

        /// <summary>
        /// This is the unfiltered list the service returns. Setting it does not rebuild
        /// StockCollectionView, so callers that replace or change it also set the view to null.
        /// StockCount reports the filtered count against this list's count.
        /// </summary>
        public ICollection<StockModel> StockListForRodeo
        {
            get { return _stockListForRodeo; }
            set
            {
                _stockListForRodeo = value;
                NotifyOfPropertyChange(() => StockListForRodeo);
            }
        }

        /// <summary>
        /// The flag is passed to the service as the last argument of GetListForRodeo. The reload
        /// started here is not awaited, so the setter returns before the new list arrives.
        /// </summary>
        public bool ShowAllStock
        {
            get { return _showAllStock; }
            set
            {
                _showAllStock = value;
                NotifyOfPropertyChange(() => ShowAllStock);
                UpdateData(false, false);
            }
        }

        /// <summary>
        /// The getter turns null into an empty string, so StockFilter only has to check for empty.
        /// </summary>
        public string Filter
        {
            get
            {
                if (string.IsNullOrEmpty(_filter))
                {
                    return string.Empty;
                }
                return _filter;
            }
            set
            {
                // Only a real change refreshes the view, which makes StockFilter run again for
                // every row. The count text is then re-raised so "showing n of m" follows the
                // filter.
                if (_filter != value)
                {
                    _filter = value;
                    NotifyOfPropertyChange(() => Filter);
                    if (StockCollectionView != null)
                    {
                        StockCollectionView.Refresh();
                    }
                    NotifyOfPropertyChange(() => StockCollectionView);
                    NotifyOfPropertyChange(() => StockCount);
                }
            }
        }

        /// <summary>
        /// The view is built lazily. While the list is null or empty, the field stays null and
        /// every read returns null. Once the list has rows, the getter takes WPF's default view for
        /// that list instance, attaches StockFilter and numbers the rows it shows.
        /// </summary>
        public ICollectionView StockCollectionView
        {
            get
            {
                if (_stockCollectionView == null)
                {
                    if (StockListForRodeo != null && StockListForRodeo.Any())
                    {
                        _stockCollectionView = CollectionViewSource.GetDefaultView(StockListForRodeo);

                        if (_stockCollectionView != null)
                        {
                            _stockCollectionView.Filter = StockFilter;
                            // AssignCreatedOrder runs after the filter is attached, so only rows
                            // that pass the filter get new numbers.
                            AssignCreatedOrder();

                            _stockCollectionView.Refresh();
                            NotifyOfPropertyChange(() => StockCollectionView);
                            NotifyOfPropertyChange(() => StockCount);
                            NotifyOfPropertyChange(() => ShowUpdateAll);
                        }
                    }
                }

                // This runs on every read, whether or not a view was built, so any binding that
                // reads the view ends the loading state.
                IsLoading = false;

                return _stockCollectionView;
            }
            // Assigning null is how the rest of the class discards the view; the notification
            // makes the grid read the getter again, which rebuilds the view from the current
            // StockListForRodeo.
            set
            {
                _stockCollectionView = value;
                NotifyOfPropertyChange(() => StockCollectionView);
            }
        }

        #endregion Observable Collections (for combo boxes)

        #region Properties for labels

        public string AlertText
        {
            get { return _alertText; }
            set
            {
                _alertText = value;
                NotifyOfPropertyChange(() => AlertText);
            }
        }

        public string AlertTextStyle
        {
            get { return _alertTextStyle; }
            set
            {
                _alertTextStyle = value;
                NotifyOfPropertyChange(() => AlertTextStyle);
            }
        }

        #endregion Properties for labels

        #endregion Properties

        #region Computed Properties

        #region Text/Label Properties

        /// <summary>
        /// Only Add mode gives the add title; both Edit and None show "Edit Stock".
        /// </summary>
        public string EditTitle
        {
            get
            {
                switch (ActiveModificationMode)
                {
                    case ModifyMode.Add:
                        return "Add Stock";
                    default:
                        return "Edit Stock";
                }
            }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        /// <summary>
        /// A StockId of 0 is treated the same as no selection. A stock whose trimmed
        /// CurrentlyAssignedTo is not blank gets a tooltip explaining why it cannot be deleted.
        /// </summary>
        public string DeleteStockTooltip
        {
            get
            {
                if (SelectedItem != null && SelectedItem.StockId != 0)
                {
                    if (StringUtil.SafeTrim(SelectedItem.CurrentlyAssignedTo) != string.Empty)
                    {
                        return $"Stock is currently assigned to {SelectedItem.CurrentlyAssignedTo}, cannot be deleted";
                    }
                    return "Click here to Delete this stock from the Rodeo";
                }
                return "Select a Stock to Delete";
            }
        }

        public string ScreenTagBrandLabel
        {
            get { return _screenTagBrandLabel; }
            set
            {
                _screenTagBrandLabel = value;
                NotifyOfPropertyChange(() => ScreenTagBrandLabel);
            }
        }

        /// <summary>
        /// This is the plain negation of IsRidingEvent. With no event selected, IsRidingEvent is
        /// false and the screen behaves as a timed event, for example using the "Tag" label.
        /// </summary>
        public bool IsTimedEvent => !IsRidingEvent;

        public bool IsRidingEvent => SelectedEventIds.Any(x => x.GetEventType() == EventType.Riding);

        /// <summary>
        /// It reads the backing field rather than StockCollectionView, so evaluating it neither
        /// builds the view nor clears IsLoading.
        /// </summary>
        public bool ShowUpdateAll => IsTimedEvent && _stockCollectionView != null && !_stockCollectionView.IsEmpty;

        /// <summary>
        /// The tooltip tests ContractorId, while ViewStock tests the Contractor object, so the
        /// tooltip and the action can disagree for a row that has an id but no loaded contractor.
        /// </summary>
        public string ViewStockTooltip
        {
            get
            {
                if (SelectedItem != null && SelectedItem.ContractorId > 0)
                {
                    return $"View this Stock's assignments for this Rodeo";
                }
                return "Select a Stock to view its assignments";
            }
        }

        /// <summary>
        /// The rough-stock case is checked first, because those events always add through the
        /// master-list dialog, whatever the current mode.
        /// </summary>
        public string AddStockTooltip
        {
            get
            {
                if (IsRoughStockEvent)
                {
                    return "Click to add Stock from the contractors' master lists";
                }
                if (ActiveModificationMode != ModifyMode.Add)
                {
                    return "Click to clear the Stock Fields";
                }
                return "Click to start adding new Stock entries";
            }
        }

        /// <summary>
        /// True if any one selected event is listed. For example, selecting both Steer and TRHL
        /// counts as rough stock because TRHL is in roughStockIds.
        /// </summary>
        private bool IsRoughStockEvent => SelectedEventIds.Any(x => roughStockIds.Contains(x));

        /// <summary>
        /// The verb is built by appending "ed": "Add" becomes "Added" and "Sav" becomes "Saved". In
        /// None mode the tooltip uses the "Saved" wording.
        /// </summary>
        public string SaveTooltip
        {
            get
            {
                if (CanDoSave && ActiveModificationMode == ModifyMode.Add)
                {
                    return "Click to Add the Stock";
                }
                if (CanDoSave && ActiveModificationMode == ModifyMode.Edit)
                {
                    return "Click to Save changes to the selected Stock entry";
                }

                var mode = ActiveModificationMode == ModifyMode.Add ? "Add" : "Sav";
                return $"All required fields must be specified before the Stock can be {mode}ed";
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;

                NotifyOfPropertyChange(() => Message);
            }
        }

        #endregion Text/Label Properties

        #region General Screen-Related Properties

        /// <summary>
        /// A null selected rodeo event makes the null-coalescing default true, which disables the
        /// selector. It is enabled only when the contractor is not being entered later and the
        /// selected event selection is not rough stock.
        /// </summary>
        public bool EnableSelectContractor
        {
            get { return (!EnterContractorLater && !(EventCompetitionSelection.SelectedRodeoEvent?.EventSelection.IsRoughStockEvent ?? true)); }
        }

        /// <summary>
        /// Each assignment is saved to the user setting whose key depends on the first selected
        /// event. This includes the assignment Handle makes when it restores the value from that
        /// setting. Turning the option on clears the contractor, and choosing a contractor turns it
        /// back off through SelectedContractor's setter.
        /// </summary>
        public bool EnterContractorLater
        {
            get { return _enterContractorLater; }
            set
            {
                _enterContractorLater = value;
                UserSettingService.SaveUserSetting(GetCheckboxKey(SelectedEventIds), _enterContractorLater.ToString());
                NotifyOfPropertyChange(() => EnterContractorLater);
                if (_enterContractorLater)
                {
                    SelectedContractor = null;
                }
                NotifyOfPropertyChange(() => EnableSelectContractor);
            }
        }

        /// <summary>
        /// A new list is built on every read. It is empty, never null, when the selector, its
        /// selected rodeo event or its Events are missing.
        /// </summary>
        public List<EventIds> SelectedEventIds => EventCompetitionSelection?.SelectedRodeoEvent?.Events?.Select(x => x.EventId).ToList() ?? new List<EventIds>();

        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get
            {
                return _eventCompetitionSelection;
            }
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(() => EventCompetitionSelection);
                NotifyCompetitionEventProperties();
            }
        }

        /// <summary>
        /// Every property raised here is computed from the selector's current event, so all of them
        /// must be re-raised whenever the selector or its event changes.
        /// </summary>
        private void NotifyCompetitionEventProperties()
        {
            NotifyOfPropertyChange(() => SelectedEventIds);
            NotifyOfPropertyChange(() => IsTimedEvent);
            NotifyOfPropertyChange(() => IsRidingEvent);
            NotifyOfPropertyChange(() => ShowUpdateAll);
            NotifyOfPropertyChange(() => CanDoSave);
            NotifyOfPropertyChange(() => SaveTooltip);
            NotifyOfPropertyChange(() => ShowTagNumber);
        }

        /// <summary>
        /// A contractor whose id is 0 or below counts as no contractor. Stock saved through
        /// PopulatePartialStock or CheckStockInDatabase then carries a null ContractorId.
        /// </summary>
        public int? SelectedContractorId
        {
            get
            {
                if (_selectedContractor != null && _selectedContractor.ContractorId > 0)
                {
                    return _selectedContractor.ContractorId;
                }
                return null;
            }
        }

        public ContractorModel SelectedContractor
        {
            get { return _selectedContractor; }
            set
            {
                _selectedContractor = value;
                // Picking a real contractor switches "enter contractor later" off. A null value
                // leaves it alone, so the EnterContractorLater setter can clear the contractor
                // without a loop.
                if (_selectedContractor != null)
                {
                    EnterContractorLater = false;
                }
                NotifyOfPropertyChange(() => SelectedContractor);
                NotifyOfPropertyChange(() => SelectedContractorId);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// This is the contractor that ChangeStockContractor writes onto every loaded stock; it is
        /// separate from the one used by the edit fields.
        /// </summary>
        public ContractorModel SelectedAllContractor
        {
            get { return _selectedAllContractor; }
            set
            {
                _selectedAllContractor = value;
                NotifyOfPropertyChange(() => SelectedAllContractor);
            }
        }

        /// <summary>
        /// Holds the contractor used for the last add. Save records it, and AddStock and
        /// SaveBackgroundCompleted put it back into SelectedContractor so consecutive entries keep
        /// the same contractor.
        /// </summary>
        public ContractorModel AddSelectedContractor
        {
            get { return _addSelectedContractor; }
            set
            {
                _addSelectedContractor = value;
                NotifyOfPropertyChange(() => AddSelectedContractor);
            }
        }

        /// <summary>
        /// Each edit-field setter re-raises CanDoSave and SaveTooltip, because a changed field can
        /// change the validation result behind HasErrors.
        /// </summary>
        public SelectionModelBase<AnimalTypeIds> SelectedAnimalType
        {
            get { return _selectedAnimalType; }
            set
            {
                _selectedAnimalType = value;
                NotifyOfPropertyChange(() => SelectedAnimalType);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        public SelectionModelBase<DeliveryType> SelectedDeliveryType
        {
            get { return _selectedDeliveryType; }
            set
            {
                _selectedDeliveryType = value;
                NotifyOfPropertyChange(() => SelectedDeliveryType);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        public SelectionModelBase<StockInspectedStatus> SelectedInspectedStatus
        {
            get { return _selectedInspectedStatus; }
            set
            {
                _selectedInspectedStatus = value;
                NotifyOfPropertyChange(() => SelectedInspectedStatus);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// This is the only property in the class with a validation attribute, so a blank brand is
        /// the field-level error that turns CanDoSave off.
        /// </summary>
        [Required(ErrorMessage = "Brand/Tag is required")]
        public string StockBrand
        {
            get { return _stockBrand; }
            set
            {
                _stockBrand = value;
                NotifyOfPropertyChange(() => StockBrand);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        public bool EditBrand
        {
            get { return _editBrand; }
            set
            {
                _editBrand = value;
                NotifyOfPropertyChange(() => EditBrand);
            }
        }

        public string StockName
        {
            get { return _stockName; }
            set
            {
                _stockName = value;
                NotifyOfPropertyChange(() => StockName);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        public string TagNumber
        {
            get { return _tagNumber; }
            set
            {
                _tagNumber = value;
                NotifyOfPropertyChange(() => TagNumber);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveTooltip);
            }
        }

        /// <summary>
        /// The stock number field is shown only when the active rodeo uses tag numbers and a riding
        /// event is selected.
        /// </summary>
        public bool ShowTagNumber => ActiveRodeo.UseTagNumber && IsRidingEvent;

        public ObservableCollection<StockModel> SelectedItems { get; set; }

        public StockModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The equality guard stops a repeated assignment of the same row from resetting
                // the mode and overwriting edits in the fields.
                if (_selectedItem == value)
                {
                    return;
                }

                _selectedItem = value;

                NotifyOfPropertyChange(() => SelectedItem);
                // The mode follows the row: an attached stock gives Edit, an unattached one gives
                // Add, and null gives None. HandleNewSelection may override the mode afterwards
                // from the whole selection.
                ActiveModificationMode = SelectedItem != null && SelectedItem.AttachedToRodeo ? ModifyMode.Edit : SelectedItem != null && !SelectedItem.AttachedToRodeo ? ModifyMode.Add : ModifyMode.None;
                // The message is cleared only when a row is selected, so deselecting keeps any
                // result message that is on screen.
                SetEditStockFields(_selectedItem, false, SelectedItem != null);
            }
        }

        public ModifyMode ActiveModificationMode
        {
            get { return _modMode; }
            set
            {
                _modMode = value;
                // Only Add mode shows "Assign"; Edit and None both show "Update".
                ButtonText = (_modMode == ModifyMode.Add) ? "Assign" : "Update";

                NotifyOfPropertyChange(() => ActiveModificationMode);
                NotifyOfPropertyChange(() => EditTitle);
                NotifyOfPropertyChange(() => EditSectionVisible);
                NotifyOfPropertyChange(() => CanDeleteStock);
                NotifyOfPropertyChange(() => CanDoSave);
                NotifyOfPropertyChange(() => SaveButtonIsDefault);
                NotifyOfPropertyChange(() => AddStockButtonVisible);
                NotifyOfPropertyChange(() => RemoveButtonEnabled);
                NotifyOfPropertyChange(() => AddStockButtonIsDefault);
            }
        }

        /// <summary>
        /// Add is set by AddStock and View by OnActivate and the constructor. After a successful
        /// save, SaveBackgroundCompleted keeps the form open for another entry only in Add.
        /// </summary>
        public ScreenMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                NotifyOfPropertyChange(() => Mode);
                NotifyOfPropertyChange(() => EditTitle);
                NotifyOfPropertyChange(() => EditSectionVisible);
            }
        }

        /// <summary>
        /// The edit fields are hidden in None mode and whenever several rows are selected. For
        /// example, Edit mode with two rows selected hides them.
        /// </summary>
        public bool EditSectionVisible => (ActiveModificationMode != ModifyMode.None) && !(SelectedItems.Count > 1);

        public bool SaveButtonIsDefault => EditSectionVisible;

        public bool RemoveButtonEnabled => ActiveModificationMode == ModifyMode.Edit;

        public bool AddStockButtonVisible
        {
            get
            {
                // All() is true for an empty selection, so with nothing selected and None mode the
                // Add Stock button is visible.
                var notAttachedToRodeo = SelectedItems.All(x => !x.AttachedToRodeo);
                return (ActiveModificationMode == ModifyMode.None) && (notAttachedToRodeo);
            }
        }

        public bool AddStockButtonIsDefault => (ActiveModificationMode == ModifyMode.None);

        #endregion General Screen-Related Properties

        #region Button-Related

        /// <summary>
        /// Saving is allowed exactly when the inherited validation reports no errors.
        /// </summary>
        public bool CanDoSave => !HasErrors;

        /// <summary>
        /// Under Caliburn.Micro's naming convention this guards the ViewStock action, and
        /// CanDeleteStock guards DeleteStock.
        /// </summary>
        public bool CanViewStock => SelectedItem != null;

        public bool CanDeleteStock => true;

        public string StockCount
        {
            get
            {
                // The count comes from the view, which holds only rows that pass the filter. For
                // example, 12 loaded rows with 5 passing give "Stock Entries: showing 5 of 12". A
                // filter that hides every row gives "Stock Entries: 0".
                if (_stockCollectionView != null && ((CollectionView)_stockCollectionView).Count > 0)
                {
                    if (StockListForRodeo != null && StockListForRodeo.Count > 0)
                    {
                        return $"Stock Entries: showing {((CollectionView)_stockCollectionView).Count} of {StockListForRodeo.Count}";

                    }
                    return $"Stock Entries: {((CollectionView)_stockCollectionView).Count}";
                }
                return "Stock Entries: 0";
            }
        }

        #endregion Button-Related

        /// <summary>
        /// Names the contractor selector as the element to focus when the edit section opens.
        /// </summary>
        public string CurrentItemElementNameToFocus => nameof(SelectedContractor);

        public IViewAware ParentScreen => this;

        #endregion Computed Properties

        #region Private Methods

        /// <summary>
        /// The check only looks at stock already loaded for the selected events; it does not query
        /// the service. Stock with an Unknown event is never reported as a duplicate.
        /// </summary>
        private bool AlreadyExistsForThisEvent(Stock stock)
        {
            if (_stockListForRodeo == null)
            {
                return false;
            }

            if (stock.EventId == EventIds.Unknown)
            {
                return false;
            }

            // Normally a match needs both contractor and brand, so brand "A12" under contractor 5
            // does not block "A12" under contractor 7. With the contractor entered later, the
            // brand alone decides. Brands are compared exactly, with no trimming and no case
            // folding.
            Func<StockModel, bool> whereFunc = x => x.ContractorId == stock.ContractorId && x.Brand == stock.Brand;
            if (EnterContractorLater)
            {
                whereFunc = x => x.Brand == stock.Brand;
            }

            return _stockListForRodeo.Any(whereFunc);
        }

        /// <summary>
        /// The service's Success flag is the answer itself: success means the stock is already in
        /// another event of the active rodeo.
        /// </summary>
        private async Task<bool> AlreadyExistsForAnotherEvent(Stock stock)
        {
            var response = await StockService.IsStockInOtherEvents(stock, ActiveRodeoID.Value);
            return response.Success;
        }

        private AnimalTypeIds FigureOutAnimalTypeId()
        {
            // Only the first selected event decides the animal type. With no events selected,
            // FirstOrDefault returns the enum's default value.
            var eventTypeList = SelectedEventIds?.Select(x => x.GetAnimalTypeFromEventId()).ToList() ?? new List<AnimalTypeIds> { AnimalTypeIds.Unknown };
            if (eventTypeList == null)
            {
                return AnimalTypeIds.Unknown;
            }
            return eventTypeList.FirstOrDefault();
        }

        private void GetEvents()
        {
            Events.Clear();
            // The event list is rebuilt from the enum, with IsEventEnabled passed for both
            // predicate arguments.
            SelectionModelBase<EventIds>.GetListForEnum(EventIds.BR, IsEventEnabled, IsEventEnabled).ForEach(x => Events.Add(x));
        }

        private void GetContractors()
        {
            // A fresh list is assigned every time, empty when the service returns nothing, so
            // Contractors is not null after the first call.
            var contractors = new List<ContractorModel>();

            if (ContractorService != null)
            {
                if (SelectedEventIds != null)
                {
                    var allContractors = ContractorService.GetListForRodeoAndEvent(ActiveRodeoID.Value, SelectedEventIds);
                    if (allContractors != null && allContractors.Count > 0)
                    {
                        contractors.AddRange(allContractors);
                    }
                }
            }

            Contractors = contractors;
        }

        private void GetDeliveryTypes()
        {
            DeliveryTypes.Clear();
            SelectionModelBase<DeliveryType>.GetListForEnum(DeliveryType.Unassigned, IsDeliveryTypeEnabled, IsDeliveryTypeEnabled).ForEach(x => DeliveryTypes.Add(x));

            // After refilling, the selection falls back to Unassigned so the form starts from a
            // neutral delivery type.
            SelectedDeliveryType = DeliveryTypes.FirstOrDefault(x => x.SelectionItem == DeliveryType.Unassigned);
        }

        private void GetAnimalTypes()
        {
            AnimalTypes.Clear();
            SelectionModelBase<AnimalTypeIds>.GetListForEnum(AnimalTypeIds.Unknown, IsAnimalTypeEnabled, IsAnimalTypeEnabled).ForEach(x => AnimalTypes.Add(x));

            // Starts the animal type at Unknown, in the same way as the delivery type.
            SelectedAnimalType = AnimalTypes.FirstOrDefault(x => x.SelectionItem == AnimalTypeIds.Unknown);
        }

        private void GetInspectedStatuses()
        {
            InspectedStatusTypes.Clear();
            SelectionModelBase<StockInspectedStatus>.GetListForEnum(StockInspectedStatus.NotInspected, IsInspectedStatusEnabled, IsInspectedStatusEnabled).ForEach(x => InspectedStatusTypes.Add(x));

            // Starts the inspected status at NotInspected.
            SelectedInspectedStatus = InspectedStatusTypes.FirstOrDefault(x => x.SelectionItem == StockInspectedStatus.NotInspected);
        }

        /// <summary>
        /// Only the first selected event chooses the setting key, and several events share one key.
        /// For example, {Steer, TRHL} gives ResetPosAfterDrawSteer, TRHL alone or Calves gives
        /// ResetPosAfterDrawHeeling, and an empty list gives ResetPosAfterDrawPerf.
        /// </summary>
        private static UserSettingType GetCheckboxKey(List<EventIds> eventTypes)
        {
            return eventTypes.Any() ?
                eventTypes.FirstOrDefault() switch
                {
                    EventIds.TRHL => UserSettingType.ResetPosAfterDrawHeeling,
                    EventIds.Calves => UserSettingType.ResetPosAfterDrawHeeling,
                    EventIds.GB => UserSettingType.ResetPosAfterDrawHeeling,
                    EventIds.Steer => UserSettingType.ResetPosAfterDrawSteer,
                    EventIds.TRHD => UserSettingType.ResetPosAfterDrawHeading,
                    EventIds.TR => UserSettingType.ResetPosAfterDrawBreakaway,
                    EventIds.LB => UserSettingType.ResetPosAfterDrawBreakaway,
                    _ => UserSettingType.ResetPosAfterDrawPerf
                }
                : UserSettingType.ResetPosAfterDrawPerf;
        }

        /// <summary>
        /// TR and LB are listed explicitly as disabled. Any other value not named in the switch is
        /// also disabled, because enabled starts as false.
        /// </summary>
        private static bool IsEventEnabled(EventIds eventType)
        {
            var enabled = false;
            switch (eventType)
            {
                case EventIds.BR:
                case EventIds.TRHD:
                case EventIds.TRHL:
                case EventIds.Steer:
                case EventIds.GoatTying:
                case EventIds.GB:
                    enabled = true;
                    break;

                case EventIds.TR:
                case EventIds.LB:
                    enabled = false;
                    break;
            }

            return enabled;
        }

        /// <summary>
        /// Only the four listed delivery types are offered; any other value is left out.
        /// </summary>
        private static bool IsDeliveryTypeEnabled(DeliveryType deliveryType)
        {
            var enabled = false;
            switch (deliveryType)
            {
                case DeliveryType.Unassigned:
                case DeliveryType.Right:
                case DeliveryType.Either:
                case DeliveryType.Left:
                    enabled = true;
                    break;
            }

            return enabled;
        }

        /// <summary>
        /// Only the listed animal types are offered, with Unknown kept as the neutral starting
        /// choice.
        /// </summary>
        private static bool IsAnimalTypeEnabled(AnimalTypeIds animalType)
        {
            var enabled = false;
            switch (animalType)
            {
                case AnimalTypeIds.Unknown:
                case AnimalTypeIds.Bull:
                case AnimalTypeIds.Horse:
                case AnimalTypeIds.Cattle:
                case AnimalTypeIds.Goat:
                    enabled = true;
                    break;
            }
            return enabled;
        }

        /// <summary>
        /// Every inspected status is offered.
        /// </summary>
        private static bool IsInspectedStatusEnabled(StockInspectedStatus inspectedStatus)
        {
            return true;
        }

        /// <summary>
        /// The stock built here is used only for duplicate checks. It takes the first selected
        /// event and the animal type from FigureOutAnimalTypeId, not from the form.
        /// </summary>
        private Stock PopulatePartialStock()
        {
            return new Stock
            {
                ContractorId = SelectedContractorId,
                Brand = StockBrand,
                AnimalTypeId = FigureOutAnimalTypeId(),
                EventId = SelectedEventIds.FirstOrDefault(),
                Name = StockName

            };
        }

        /// <summary>
        /// The lookup uses only animal type, brand and contractor. Save treats a result with a
        /// non-zero StockId as existing stock to reuse instead of creating a new one.
        /// </summary>
        private async Task<Stock> CheckStockInDatabase()
        {
            var partialStock = new Stock
            {
                AnimalTypeId = FigureOutAnimalTypeId(),
                Brand = StockBrand,
                ContractorId = SelectedContractorId
            };
            return await StockService.Find(partialStock);
        }

        private bool StockFilter(object sender)
        {
            var accept = true;

            // A row passes if any one of brand, name, contractor name or contractor initials
            // contains the filter, ignoring case. For example, the filter "ab" keeps a row whose
            // brand is "AB12" or whose initials are "JAB".
            if (Filter != null && Filter != string.Empty)
            {
                accept = (StringUtil.SafeTrim((sender as StockModel).Brand).ToUpper().Contains(Filter.ToUpper())) ||
                    (StringUtil.SafeTrim((sender as StockModel).Name).ToUpper().Contains(Filter.ToUpper())) ||
                    (StringUtil.SafeTrim((sender as StockModel).ContractorName).ToUpper().Contains(Filter.ToUpper())) ||
                    (StringUtil.SafeTrim((sender as StockModel).ContractorInitials).ToUpper().Contains(Filter.ToUpper()));
            }

            return accept;
        }

        /// <summary>
        /// A non-null stock is copied into the edit fields. A null stock clears them, and
        /// setAddModeIfNull then also switches to Add mode. Every button, tooltip and visibility
        /// property is re-raised at the end, because all of them depend on the fields and the mode.
        /// </summary>
        private void SetEditStockFields(StockModel stock, bool setAddModeIfNull, bool clearMessage)
        {
            if (stock != null)
            {
                StockBrand = StringUtil.SafeTrim(stock.Brand);
                StockName = StringUtil.SafeTrim(stock.Name);
                TagNumber = stock.AnimalNumber.ToString();
                // The contractor must already be in Contractors; otherwise the selector is left
                // empty for this row.
                SelectedContractor = Contractors.FirstOrDefault(x => x.ContractorId == stock.ContractorId);
                SelectedDeliveryType = DeliveryTypes.FirstOrDefault(x => x.SelectionItem == stock.DeliveryType);
                SelectedInspectedStatus = InspectedStatusTypes.FirstOrDefault(x => x.SelectionItem == stock.InspectedStatus);
                ButtonText = stock.AttachedToRodeo ? "Update" : "Assign";
                // Only an attached stock forces Edit mode here. For an unattached row, the mode
                // already set by the SelectedItem setter or HandleNewSelection is kept.
                if (stock.AttachedToRodeo)
                {
                    ActiveModificationMode = ModifyMode.Edit;
                }
                NotifyOfPropertyChange(() => CanDoSave);
            }
            else
            {
                StockBrand = string.Empty;
                TagNumber = String.Empty;
                StockName = string.Empty;
                // Outside Edit mode the contractor survives the clear, so after an add the next
                // entry starts with the same contractor.
                if (ActiveModificationMode == ModifyMode.Edit)
                {
                    SelectedContractor = null;
                }
                SelectedDeliveryType = DeliveryTypes.FirstOrDefault(x => x.SelectionItem == DeliveryType.Unassigned);
                SelectedInspectedStatus = InspectedStatusTypes.FirstOrDefault(x => x.SelectionItem == StockInspectedStatus.NotInspected);
                if (setAddModeIfNull)
                {
                    ActiveModificationMode = ModifyMode.Add;
                    ButtonText = "Assign";
                    NotifyOfPropertyChange(() => EditTitle);
                }
            }

            NotifyOfPropertyChange(() => CanDoSave);
            NotifyOfPropertyChange(() => CanDeleteStock);
            NotifyOfPropertyChange(() => SaveTooltip);
            NotifyOfPropertyChange(() => AddStockTooltip);
            NotifyOfPropertyChange(() => DeleteStockTooltip);
            NotifyOfPropertyChange(() => CanViewStock);
            NotifyOfPropertyChange(() => ViewStockTooltip);
            NotifyOfPropertyChange(() => AddStockButtonVisible);
            NotifyOfPropertyChange(() => EditSectionVisible);
            NotifyOfPropertyChange(() => SaveButtonIsDefault);
            NotifyOfPropertyChange(() => AddStockButtonIsDefault);


            // Focus is moved only when a contractor is selected; with none selected, the current
            // focus is left alone.
            if (SelectedContractor != null)
            {
                SetEditFocus(SelectedContractor.ContractorId);
            }
        }

        /// <summary>
        /// With a known contractor and an active edit mode, the cursor goes to the brand field so
        /// the next entry can be typed at once; otherwise it goes to the contractor selector.
        /// </summary>
        private void SetEditFocus(int currentContractorId)
        {
            if (ActiveModificationMode != ModifyMode.None && currentContractorId > 0)
            {
                Helpers.FocusManager.SetFocus(this, nameof(StockBrand));
            }
            else
            {
                Helpers.FocusManager.SetFocus(this, nameof(SelectedContractor));
            }
        }

        /// <summary>
        /// Shows the stock's assignments in a modal dialog with a single OK button. A source that
        /// is not a StockModel gives the assignments view a null stock.
        /// </summary>
        public void ContextMenuShowAssignments(object source)
        {
            var vm = IoC.Get<StockAssignmentsViewModel>();
            vm.Stock = source as StockModel;
            vm.Title = "Current Stock Assignments";

            var dialog = IoC.Get<DialogViewModel>();
            dialog.Content = vm;
            dialog.Title = vm.Title;
            dialog.MinWidth = 500;
            dialog.MinHeight = 500;
            dialog.DialogButtonType = DialogButtonType.Ok;
            WindowManager.ShowDialog(dialog);
        }

        /// <summary>
        /// The clicked row is not used: the delete acts on SelectedItems, and the method returns
        /// without waiting for the deletion to finish.
        /// </summary>
        public void ContextMenuDelete(object source)
        {
            DeleteStock().ContinueWith((callback) =>
            {
            });
        }

        #endregion Private Methods

        #region Caliburn Micro Events Handlers
        /// <summary>
        /// A rodeo change reloads contractors first and then the stock. An event change reloads the
        /// stock with eventChanged set, which resets the mode to None, clears the contractor and
        /// then loads the contractors for the new events. Both paths then restore the "enter
        /// contractor later" choice.
        /// </summary>
        public async Task Handle(EventCompetitionChangedEvent message)
        {
            if (EventCompetitionSelection != null)
            {
                if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Rodeo)
                {
                    GetContractors();
                    await UpdateData(true, false);
                    NotifyCompetitionEventProperties();
                }
                else if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Event)
                {
                    NotifyOfPropertyChange(() => SelectedEventIds);
                    // The continuation is empty, so the await only waits for the reload to finish.
                    await UpdateData(true, true).ContinueWith((callback) =>
                    {
                    });

                    NotifyOfPropertyChange(() => CanDoSave);
                    NotifyOfPropertyChange(() => SaveTooltip);
                    NotifyOfPropertyChange(() => IsTimedEvent);
                    NotifyOfPropertyChange(() => ShowUpdateAll);
                    SelectedContractor = null;
                    NotifyOfPropertyChange(() => SelectedContractor);
                    GetContractors();
                }

                // Timed events restore the choice saved for this event's setting key; riding
                // events always require a contractor. The EnterContractorLater setter writes the
                // restored value back under the same key.
                if (IsTimedEvent)
                {
                    var settingKey = GetCheckboxKey(SelectedEventIds);
                    // An empty string is the default passed to the setting lookup. A failed lookup
                    // falls back to false.
                    var userSetting = await UserSettingService.GetUserSetting(settingKey, "");
                    if (userSetting.Success)
                    {
                        EnterContractorLater = userSetting.Result.DoBoolParseFromString();
                    }
                    else
                    {
                        EnterContractorLater = false;
                    }
                }
                else
                {
                    EnterContractorLater = false;
                }
                NotifyOfPropertyChange(() => EnableSelectContractor);
            }
        }

        /// <summary>
        /// The screen is reset to View mode with no selection before the lists are loaded. LoadInit
        /// contains no await, so it runs to completion inside this call even though its task is not
        /// awaited.
        /// </summary>
        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            IsDeleting = false;
            SelectedItem = null;
            this.Mode = ScreenMode.View;
            this.ActiveModificationMode = ModifyMode.None;
            SetEditStockFields(null, false, true);
            LoadInit();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Configures the shared selector to hide competitions and gos, then refills the contractor
        /// and combo-box lists that SetEditStockFields and Save search.
        /// </summary>
        public async Task LoadInit()
        {
            SelectedItems.Clear();
            ActiveModificationMode = ModifyMode.None;
            if (EventCompetitionSelection != null)
            {
                EventCompetitionSelection.HideCompetitions = true;
                EventCompetitionSelection.HideGos = true;
                EventCompetitionSelection.ShowSection = false;

            }

            GetEvents();
            GetContractors();
            GetDeliveryTypes();
            GetAnimalTypes();
            GetInspectedStatuses();
        }

        public void SelectedRowsChangedHandler(SelectionChangedEventArgs e)
        {
            // CheckMoveUpDown sets this flag while it rewrites the selection itself, so the grid's
            // resulting selection event does not add the row a second time.
            if (ProcessingStockSelection)
            {
                return;
            }

            foreach (StockModel x in e.AddedItems)
            {
                // Rows are added only once, so SelectedItems stays free of duplicates even when
                // the grid reports a row again.
                if (!SelectedItems.Contains(x))
                {
                    SelectedItems.Add(x);
                }
            }
            foreach (StockModel x in e.RemovedItems)
            {
                SelectedItems.Remove(x);
            }
            HandleNewSelection();
        }

        private void HandleNewSelection()
        {
            // SelectedItem is set only when it is still empty, so the first row of a new
            // multi-selection becomes the current item while an existing one is kept.
            if (SelectedItems.Count > 0 && SelectedItem == null)
            {
                SelectedItem = SelectedItems[0];
            }

            var notAttached = SelectedItems.Any(x => !x.AttachedToRodeo);

            DisplayDeleteSelectedButton = SelectedItems.Count > 1 & notAttached;

            // This overrides the mode chosen by the SelectedItem setter, so the mode reflects the
            // whole selection rather than the single current row.
            ActiveModificationMode = GetModifyMode();

            DisplayDeleteSelectedButton = SelectedItems.Count > 1 & notAttached;

            // With several rows selected the edit fields are left as they are, because the edit
            // section is hidden in that case. With no rows selected they are cleared.
            if (SelectedItems.Count <= 1)
            {
                SetEditStockFields(SelectedItems.FirstOrDefault(), false, false);
            }
            NotifyOfPropertyChange(() => EditSectionVisible);
            if (SelectedItem != null)
            {
                var contractorId = SelectedItem.ContractorId ?? 0;
                SetEditFocus(contractorId);
            }
        }

        /// <summary>
        /// The count decides the mode, except that a single unattached row is counted as zero.
        /// Traced: 0 rows gives Add, 1 attached row gives Edit, 1 unattached row gives Add, and 2
        /// or more rows give None.
        /// </summary>
        private ModifyMode GetModifyMode()
        {
            var count = SelectedItems.Count;
            if (count == 1 && !SelectedItems[0].AttachedToRodeo)
            {
                count = 0;
            }
            return count switch
            {
                0 => ModifyMode.Add,
                1 => ModifyMode.Edit,
                _ => ModifyMode.None,
            };
        }

        /// <summary>
        /// Every loaded stock, including rows hidden by the filter, gets the chosen contractor and
        /// is saved one at a time. The list is reloaded only after the last save.
        /// </summary>
        public async Task ChangeStockContractor()
        {
            if (SelectedAllContractor == null)
            {
                ShowMessage("Error", "A contractor must be selected. Update failed.");
                return;
            }

            foreach (var stock in StockListForRodeo)
            {
                stock.ContractorId = SelectedAllContractor.ContractorId;
                // The Contractor object is cleared so the stock no longer holds the previous
                // contractor alongside the new id.
                stock.Contractor = null;
                await StockService.AddOrUpdateStock(stock, SelectedEventIds);
            }

            await UpdateData(false, false);

            AddMessage(MessageType.Success, "Stock Contractors Updated", "");
        }

        public async Task Save()
        {
            // Any mode other than Add is treated as an update, so a save in None mode goes down
            // the update path.
            var update = (ActiveModificationMode != ModifyMode.Add);
            var indicativeMode = (update) ? "Save" : "Add";

            // Unless the contractor is to be entered later, a contractor with a positive id is
            // required before anything else is checked.
            if (!EnterContractorLater)
            {
                if (SelectedContractor == null || SelectedContractor.ContractorId <= 0)
                {
                    ShowMessage("Error", "Contractor required for all events, unless overridden for timed events.");
                    return;
                }
            }

            try
            {
                if (HasErrors)
                {
                    ShowMessage("Error", Error);
                    return;
                }

                // The event list is captured now and carried in SaveData, so the background save
                // links the stock to the events selected at the moment Save was pressed.
                List<EventIds> eventIds = SelectedEventIds == null ? new List<EventIds> { EventIds.Unknown } : SelectedEventIds.ToList();
                bool addButFoundInDB = false;
                Stock addButFoundInDBStock = null;
                if (update == false)
                {
                    var alreadyExistsThisEvent = false;
                    var alreadyThisStockCurrentlyInEventInDatabase = false;

                    var stock = PopulatePartialStock();
                    // The contractor is remembered before the checks, so SaveBackgroundCompleted
                    // can restore it for the next entry.
                    AddSelectedContractor = SelectedContractor;
                    alreadyExistsThisEvent = AlreadyExistsForThisEvent(stock);
                    if (alreadyExistsThisEvent)
                    {
                        ShowMessage("Error", "The stock has already been added to this event for the contractor.");
                        return;
                    }

                    // Timed events skip the check against other events; riding events query the
                    // service and ask for confirmation when the stock is already used elsewhere in
                    // this rodeo.
                    if (IsTimedEvent)
                    {
                        alreadyThisStockCurrentlyInEventInDatabase = false;
                    }
                    else
                    {
                        alreadyThisStockCurrentlyInEventInDatabase = await AlreadyExistsForAnotherEvent(stock);
                    }

                    if (alreadyThisStockCurrentlyInEventInDatabase)
                    {
                        var addContinue = AskYesNoQuestion("Continue Saving?",
                            $"This stock has already been added for another event for this rodeo. Are you sure you wish to add this Stock to this event too?");

                        if (!addContinue)
                        {
                            AddMessage(MessageType.Info, "Save cancelled", "");
                            return;
                        }
                    }

                    // The database lookup runs only when the stock was not found in another event.
                    // If the user confirmed adding such a stock, no lookup is made and a new stock
                    // object is saved.
                    if (!alreadyExistsThisEvent && !alreadyThisStockCurrentlyInEventInDatabase)
                    {
                        //check to see if the stock already exists in the stock table
                        addButFoundInDBStock = await CheckStockInDatabase();

                        if (addButFoundInDBStock != null && addButFoundInDBStock.StockId != 0)
                        {
                            addButFoundInDB = true;
                        }
                    }
                }
                else
                {
                    //need to prevent entering same brand as existing stock within this event
                    var partialStock = PopulatePartialStock();
                    partialStock.StockId = SelectedItem.StockId;
                    // In Edit mode duplicates are checked only when the brand was changed. Riding
                    // events ask the service whether the contractor already uses the brand; other
                    // events check the loaded list.
                    if (partialStock.Brand != SelectedItem.Brand)
                    {
                        // The first selected event's type decides which duplicate check is used.
                        if (EventCompetitionSelection.SelectedRodeoEvent.Events != null && EventCompetitionSelection.SelectedRodeoEvent.Events.First().Event.EventType == EventType.Riding)
                        {
                            var serviceResponse = await StockService.IsDuplicateBrand(partialStock);
                            if (serviceResponse.Result)
                            {
                                ShowMessage("Error", $"The Brand '{partialStock.Brand}' is already being used by that Contractor. Save failed.");
                                return;
                            }
                        }
                        else if (AlreadyExistsForThisEvent(partialStock))
                        {
                            ShowMessage("Error", "The stock has already been added to this event for the contractor, or the contractor is being added later.");
                            return;
                        }
                    }
                }

                var tagNumber = IntegerUtil.Parse(TagNumber);

                // A negative parse result stops the save with a message, before any object is
                // built.
                if (tagNumber < 0)
                {
                    AddMessage(MessageType.Error, $"Stock Number must be a number (or empty). Save cancelled.", "");
                    return;
                }

                if (CanDoSave)
                {
                    // In Add mode, or with nothing selected, the working object starts empty; in
                    // Edit mode it comes from SelectedItem.ShallowCopy(). When an existing
                    // database stock was found, that stock replaces it.
                    var workingCopy = (SelectedItem == null || ActiveModificationMode == ModifyMode.Add) ? new StockModel() : SelectedItem.ShallowCopy();
                    if (addButFoundInDB)
                    {
                        workingCopy = new StockModel(addButFoundInDBStock);
                    }

                    workingCopy.RodeoId = ActiveRodeoID.Value;
                    workingCopy.AnimalTypeId = FigureOutAnimalTypeId();
                    workingCopy.Name = StringUtil.SafeTrim(StockName);
                    workingCopy.Brand = StringUtil.SafeTrim(StockBrand);
                    // With the contractor entered later, the saved stock carries no contractor id.
                    if (!EnterContractorLater)
                    {
                        workingCopy.ContractorId = SelectedContractor.ContractorId;
                    }
                    else
                    {
                        workingCopy.ContractorId = null;
                    }
                    workingCopy.Contractor = null;
                    workingCopy.DeliveryType = SelectedDeliveryType.SelectionItem;
                    workingCopy.InspectedStatus = SelectedInspectedStatus.SelectionItem;
                    // Every saved stock is marked attached and active, whether it is new or
                    // updated.
                    workingCopy.AttachedToRodeo = true;
                    workingCopy.Active = true;
                    if (tagNumber >= 0)
                    {
                        workingCopy.AnimalNumber = tagNumber;
                    }

                    var saveData = new SaveData { Stock = workingCopy, StockExists = addButFoundInDB, ExistingStock = addButFoundInDBStock, Mode = ActiveModificationMode, EventIds = eventIds };

                    // SaveBackground and SaveBackgroundCompleted have BackgroundWorker signatures.
                    // The SaveData goes in as the worker argument, and a SaveResponse comes back
                    // as e.Result.
                    RunInBackground(SaveBackground, saveData, SaveBackgroundCompleted);
                }
                else
                {
                    AddMessage(MessageType.Info, $"Please specify all required fields in order to {indicativeMode} the Stock", "");
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.Error(LogTaskType.StockMaintenance, exc, $"Error attempting to {indicativeMode} stock: {ActiveRodeoID.Value}", null);
                ShowMessage("Error", $"Error attempting to {indicativeMode} stock: {exc.Message}");
            }
        }

        /// <summary>
        /// After SaveBackground, a positive Response.Result is the stock id. The stock is then
        /// added to the loaded list and the view is discarded so it rebuilds with the new row. On
        /// success the form either stays in Add mode for the next entry or returns to None.
        /// </summary>
        private void SaveBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = e.Result as SaveResponse;
            if (result == null)
            {
                AddMessage(MessageType.Error, "", "");
            }
            //This adds the stock to the list behind the screen so if not in View mode the click of an Add Stock button,
            // it will be available

            if (result.Response.Result > 0)
            {
                AddStockToCollection(result.Stock, false);
                _stockCollectionView = null;
                NotifyOfPropertyChange(() => StockCollectionView);
            }

            if (result.Response.Success)
            {
                // After an edit the grid row is selected again by StockId, and the saved values
                // are copied onto it so bound cells show the change before the reload started here
                // (not awaited) completes.
                if (ActiveModificationMode != ModifyMode.Add)
                {
                    //this sets the grid row to the updated information relative to the grid (not the stock list behind the grid)
                    SelectedItem = StockListForRodeo.FirstOrDefault(s => s.StockId == result.Stock.StockId);
                    //if the name changed in the update, we want the property notify to pick that up
                    result.Stock.Copy(SelectedItem);

                    UpdateData(false, false);
                }

                // The verb is the mode name plus "ed": Add gives "Added" and Edit gives "Edited".
                AddMessage(MessageType.Success, $"Stock '{result.Stock.Brand}' {result.Mode}ed successfully", "");

                if (Mode == ScreenMode.Add)
                {
                    SelectedItem = StockListForRodeo.FirstOrDefault(s => s.StockId == result.Stock.StockId);

                    // Clears the form and switches to Add mode.
                    SetEditStockFields(null, true, false);


                    // Clearing SelectedItem sets the mode to None through its setter, so Add mode
                    // is set again below. The contractor from the last add is put back so the next
                    // entry keeps it.
                    SelectedItem = null;
                    SelectedContractor = AddSelectedContractor;
                    ActiveModificationMode = ModifyMode.Add;

                    if (!EnterContractorLater)
                    {
                        SetEditFocus(SelectedContractor.ContractorId);
                    }
                }
                else
                {
                    ActiveModificationMode = ModifyMode.None;
                    ResetDefault();
                }
            }
            else
            {
                ShowMessage("Error", $"Error {ActiveModificationMode}ing Stock '{result.Stock.Brand}': {StringUtil.SafeTrim(result.Response.Message)}");
            }
        }

        /// <summary>
        /// Saves the stock for the first selected event, converts the returned id with
        /// GetStockIdFromRodeoStockIdAsync, and then links the stock to every event captured in
        /// SaveData. The link call's response replaces the save response, and on success its Result
        /// is set to the StockId that SaveBackgroundCompleted expects.
        /// </summary>
        private void SaveBackground(object sender, DoWorkEventArgs e)
        {
            var saveData = e.Argument as SaveData;

            if (saveData == null)
            {
                ShowMessage("Error Saving Stock", "No stock specified.");
                return;
            }

            var eventId = SelectedEventIds?.FirstOrDefault() ?? EventIds.Unknown;
            var response = ExecuteTaskSynchronously<ServiceResponse<int>>(StockService.AddOrUpdateStock(saveData.Stock, eventId));

            // Linking happens only when the save succeeded and at least one event is selected;
            // otherwise the save response is passed on unchanged.
            if (response.Success && SelectedEventIds != null && SelectedEventIds.Any())
            {
                if (response.Result > 0)
                {
                    var stockId = ExecuteTaskSynchronously(StockService.GetStockIdFromRodeoStockIdAsync(response.Result));
                    if (stockId > 0)
                    {
                        saveData.Stock.StockId = stockId.Value;
                    }

                    response = ExecuteTaskSynchronously(StockService.LinkToRodeoEvent(saveData.Stock, ActiveRodeoID.Value, saveData.EventIds, false, false));
                    if (response.Success)
                    {
                        if (saveData.Mode == ModifyMode.Edit || saveData.Mode == ModifyMode.Add)
                        {
                            response.Result = saveData.Stock.StockId;
                        }
                    }
                    // The selected contractor is attached to the saved stock so the row can show
                    // its contractor once it is added to the list.
                    if (SelectedContractor != null)
                    {
                        AddSelectedContractor = SelectedContractor;
                        saveData.Stock.Contractor = AddSelectedContractor;
                        if (saveData.Mode != ModifyMode.Add)
                        {
                            if (StockListForRodeo?.ToList().IndexOf(SelectedItem) > -1)
                            {
                                response.Result = saveData.Stock.StockId;
                            }
                        }
                    }
                }
                else
                {
                    // A successful save that returns id 0 is turned into a failure, so
                    // SaveBackgroundCompleted neither adds nor selects a row.
                    response.Success = false;
                    response.Message = "Stock ID of 0 returned from Save operation";
                }
            }


            e.Result = new SaveResponse { Stock = saveData.Stock, Mode = saveData.Mode, Response = response };
        }

        public void Cancel()
        {
            // While the screen is in Add mode, cancelling an edit returns to Add mode. Cancelling
            // from Add mode, or from View mode, returns to None. For example, Mode Add with
            // ActiveModificationMode Edit gives Add.
            ActiveModificationMode = (Mode == ScreenMode.Add && ActiveModificationMode != ModifyMode.Add) ? ModifyMode.Add : ModifyMode.None;
            ResetDefault();
        }

        /// <summary>
        /// Clearing SelectedItem also resets the mode and clears the edit fields through that
        /// property's setter.
        /// </summary>
        private void ResetDefault()
        {
            SelectedItem = null;
        }

        /// <summary>
        /// For rough-stock events, stock is picked from the contractors' master lists. Otherwise
        /// the form is cleared into Add mode with the contractor from the last add.
        /// </summary>
        public async Task AddStock()
        {
            if (IsRoughStockEvent)
            {
                await AddStockFromMasterList();
            }
            else
            {
                // The id is read before SelectedItem is cleared, so the focus decision uses the
                // remembered contractor.
                var keepContractorId = AddSelectedContractor?.ContractorId ?? 0;

                SelectedItem = null;
                Mode = ScreenMode.Add;
                ActiveModificationMode = ModifyMode.Add;
                SelectedContractor = AddSelectedContractor;

                SetEditStockFields(null, true, true);

                SetEditFocus(keepContractorId);
            }
        }

        private async Task AddStockFromMasterList()
        {
            var eventIds = SelectedEventIds.ToList();
            var vm = IoC.Get<MasterListStockViewModel>();
            vm.EventIds = eventIds;
            // The dialog's list is loaded before the dialog is shown. Nothing is added unless the
            // user confirms with at least one stock picked.
            await vm.LoadData();
            var dialog = IoC.Get<DialogViewModel>();
            dialog.Content = vm;
            dialog.Title = vm.Title;
            dialog.MinWidth = 650;
            dialog.MinHeight = 500;
            dialog.DialogButtonType = DialogButtonType.OkCancel;
            var result = WindowManager.ShowDialog(dialog);

            var picked = vm.SelectedStock;

            if (result != true || !picked.Any())
            {
                return;
            }

            try
            {
                var added = 0;
                // The picked stock is added once for each selected event, and the message reports
                // the sum of the counts the service returns. For example, two events that each add
                // 3 stock give "6 Stock added".
                foreach (var ev in eventIds)
                {
                    added += await StockService.AddToRodeoStock(ActiveRodeoID.Value, ev, picked);
                }

                await UpdateData(false, false);
                AddMessage(MessageType.Success, $"{added} Stock added from the master list", "");
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(LogTaskType.StockMaintenance, ex, $"Error adding master list stock: {ex.Message}", ActiveRodeoID.Value);
                ShowMessage("Error", $"Error adding master list stock: {ex.Message}");
            }
        }

        /// <summary>
        /// Requires a loaded Contractor object on the selected row, not just a contractor id.
        /// </summary>
        public void ViewStock()
        {
            if (SelectedItem != null && SelectedItem.Contractor != null)
            {
                ContextMenuShowAssignments(SelectedItem);
            }
            else
            {
                AddMessage(MessageType.Info, "Please select a Stock to view its assignments.", "");
            }
        }

        /// <summary>
        /// The selection is copied to an array before deleting, because deletes change the
        /// selection through grid events while the loop runs. Each stock that cannot be deleted
        /// shows its own message and the loop goes on.
        /// </summary>
        public async Task DeleteSelectedStock()
        {
            var toDelete = SelectedItems.ToArray();
            IsDeleting = true;
            foreach (var stock in toDelete)
            {
                await DeleteStock(stock);
            }

            SelectedItems.Clear();
            // IsDeleting is cleared once the reload has finished, so arrow-key navigation works
            // again.
            await UpdateData(true, false).ContinueWith((o) =>
                {
                    if (StockCollectionView == null || StockCollectionView.IsEmpty)
                    {
                        IsDeleting = false;
                    }
                }
            );
            IsDeleting = false;
        }

        /// <summary>
        /// Only rows that pass the current filter are deleted, since the list is taken from the
        /// view. Stock that has participated or is drawn somewhere is skipped with a message for
        /// each.
        /// </summary>
        public async Task DeleteAllStock()
        {
            var canContinue = AskYesNoQuestion("Continue Delete?",
                $"Are you sure you wish to delete ALL unassigned stock for this event?");

            if (!canContinue)
            {
                AddMessage(MessageType.Info, "Delete cancelled", "");
                return;
            }

            IsDeleting = true;
            ResetDefault();

            // The rows are copied out first because DeleteStock removes them from the list behind
            // the view.
            var items = new List<StockModel>();

            foreach (var item in StockCollectionView)
            {
                items.Add((StockModel)item);
            }

            foreach (var stock in items)
            {
                // Passing true skips the per-stock success message and the view reset; the single
                // reload below does both for the whole batch.
                await DeleteStock(stock, true);
            }

            await UpdateData(true, false).ContinueWith((o) =>
            {
                if (StockCollectionView == null || StockCollectionView.IsEmpty)
                {
                    IsDeleting = false;
                    // The audit entry is written only when no stock is left in the reloaded view,
                    // that is when every visible row was removed.
                    LoggerService.Instance.Audit("Deleted all stock in " + LegacyUtil.GetEventCode(SelectedEventIds.First()), rodeoId: RodeoId);
                }
            }
            );
            IsDeleting = false;
        }

        /// <summary>
        /// Stock that has participated in the rodeo, or is still drawn to an assignment, is refused
        /// with a message. Otherwise it is unlinked from every selected event; on success it is
        /// removed from the loaded list and, unless part of a delete-all, the view is reset and the
        /// form cancelled.
        /// </summary>
        private async Task DeleteStock(StockModel stock, bool deleteAll = false)
        {
            string brand = $"'{stock.Brand}'";
            if (stock.HasParticipated)
            {
                ShowMessage("Error", $"The stock {brand} has participated in this rodeo. Deletion is not possible.");
                return;
            }

            if (stock.CurrentAssignmentAndPositionList.Count > 0)
            {
                // The assignments are joined one per line. For example, the entries "A" and "B"
                // become "A\nB". The count check before it keeps Aggregate from running on an
                // empty list.
                ShowMessage("Delete Stock?", $"The stock {brand} has been drawn to:\n{stock.CurrentAssignmentAndPositionList.Aggregate((a, x) => a + "\n" + x)}\n\nYou must first unassign this stock from it's assignment before deleting.");
                return;
            }

            var response = await StockService.UnlinkFromRodeoEvent(stock, ActiveRodeoID.Value, SelectedEventIds ?? new List<EventIds> { EventIds.Unknown });
            // For timed events the stock-table row is deleted only when the unlink succeeded.
            if (IsTimedEvent && response.Success)
            {
                //for timed events the stock entry needs to be removed from the stock table as well
                await StockService.DeleteFromStockTable(stock.StockId);
            }
            if (response.Success)
            {
                StockListForRodeo.Remove(stock);
                if (!deleteAll)
                {
                    //Easiest way to refresh the stock list and get rid of the deleted entry.
                    StockCollectionView = null;
                    AddMessage(MessageType.Success, $"Stock '{brand}' successfully deleted from Rodeo", "");
                    Cancel();
                }
            }
            else
            {
                ShowMessage("Error", $"Error deleting Stock '{stock.Brand}': {response.Message}");
            }
        }

        /// <summary>
        /// Deletes each selected row through the single-stock overload, which reports its own
        /// outcome. Any exception is logged against the active rodeo and shown.
        /// </summary>
        public async Task DeleteStock()
        {
            try
            {
                if (!SelectedItems.Any())
                {
                    AddMessage(MessageType.Warning, "Please select stock to delete.", "");
                    return;
                }

                foreach (var stock in SelectedItems.ToArray())
                {
                    await DeleteStock(stock);
                }
            }
            catch (Exception exc)
            {
                LoggerService.Instance.Error(LogTaskType.StockMaintenance, exc, $"Error attempting to delete stock: {exc.Message}", ActiveRodeoID.Value);

                ShowMessage("Error", $"Error attempting to delete stock: {exc.Message}");
            }
        }

        /// <summary>
        /// Returns to the screen that opened this one: the draw screen first, then contractor
        /// maintenance, otherwise home.
        /// </summary>
        public void Done()
        {
            if (ReturnToDraw)
            {
                var screen = IoC.Get<DrawMaintenanceViewModel>();
                ChangeView(screen);
            }
            else if (ReturnToContractor)
            {
                var screen = IoC.Get<ContractorMaintenanceViewModel>();
                ChangeView(screen);
            }
            else
            {
                GoHome();
            }
        }

        public void Export()
        {
            var vm = IoC.Get<ReportViewModel>();

            vm.ReportName = "StockListReport.rdlc";
            // The selected event selection's id is passed to the report as the default value of a
            // hidden parameter.
            vm.Report.Parameters.Add(new ReportParameter
            {
                ReportId = vm.Report.ReportId,
                Name = "@CheckFromUserSetting",
                Title = "Check From User Setting",
                ParameterType = ReportParameterType.Hidden,
                DefaultValue = EventCompetitionSelection.SelectedRodeoEvent.EventSelection.EventSelectionID.ToString()
            });

            ChangeView(vm);
        }

        public void ContractorMaintenance()
        {
            var screen = IoC.Get<ContractorMaintenanceViewModel>();
            ChangeView(screen);
        }

        public void ResetSearch()
        {
            Filter = string.Empty;
        }

        /// <summary>
        /// Arrow keys are handled here only when at most one row is selected and no delete is
        /// running. e.Handled stops the grid's own navigation, and the view's current item is then
        /// moved one step and selected.
        /// </summary>
        public void CheckMoveUpDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var isUp = e.Key == Key.Up;
            var isDown = e.Key == Key.Down;
            var isArrow = isUp || isDown;

            if ((SelectedItems.Count > 1) || !isArrow || IsDeleting)
            {
                return;
            }

            e.Handled = true;

            var col = StockCollectionView;
            if (col == null)
            {
                return;
            }

            // A selected row that is not in the view leaves the position at -1. Then Up returns
            // without change and Down moves to position 0, the first row.
            col.MoveCurrentTo(SelectedItem);
            if (isUp)
            {
                if (col.CurrentPosition != -1)
                {
                    col.MoveCurrentToPosition(col.CurrentPosition - 1);
                }
                // At the top row, moving up goes before the first row, so the method returns and
                // the selection stays on the first row.
                if (col.IsCurrentBeforeFirst)
                {
                    return;
                }
            }
            if (isDown)
            {
                // At the last row, moving down goes past the end, and the position is stepped back
                // so the last row stays selected.
                col.MoveCurrentToPosition(col.CurrentPosition + 1);
                if (col.IsCurrentAfterLast)
                {
                    col.MoveCurrentToPosition(col.CurrentPosition - 1);
                }
            }

            // The flag stops SelectedRowsChangedHandler from adding the row again while the
            // selection is replaced with the single current item.
            ProcessingStockSelection = true;
            var m = (StockModel)col.CurrentItem;
            SelectedItems.Clear();
            SelectedItems.Add(m);
            SelectedItem = m;
            ProcessingStockSelection = false;
        }

        /// <summary>
        /// Set only during CheckMoveUpDown's own selection change; SelectedRowsChangedHandler
        /// returns at once while it is true.
        /// </summary>
        public bool ProcessingStockSelection { get; set; }

        /// <summary>
        /// Loads the stock for the selected events. A failure or an empty selection leaves
        /// StockListForRodeo null, so the view stays null and the count reads 0. The view is always
        /// discarded for a rebuild, the selection is cleared unless in Add mode, and the form is
        /// reset. The method returns true in every case.
        /// </summary>
        public async Task<bool> UpdateData(bool clearMessage, bool eventChanged)
        {
            IsLoading = true;
            var response = new ServiceResponse<ICollection<StockModel>>
            {
                Success = false,
                Message = string.Empty,
                Result = null
            };

            if (SelectedEventIds == null || SelectedEventIds.Count == 0)
            {
                response.Message = "No Event Selected";
            }
            else
            {
                // Calves is left out of the query, so a selection of {TRHL, Calves} loads only
                // TRHL stock.
                var eventIdsToLoad = SelectedEventIds.Where(x => x != EventIds.Calves).ToList();
            
                response = await StockService.GetListForRodeo(ActiveRodeoID.Value, eventIdsToLoad, true, ShowAllStock);
            }

            if (!response.Success || response.Result == null || response.Result.Any() == false)
            {
                IsLoading = false;
            }

            StockListForRodeo = response.Success ? response.Result : null;

            // A new event invalidates the current edit, so the mode is reset and the stock number
            // field's visibility is re-checked for the new event type.
            if (eventChanged)
            {
                ActiveModificationMode = ModifyMode.None;
                NotifyOfPropertyChange(() => ShowTagNumber);
            }
            StockCollectionView = null;
            Message = string.Empty;
            if (ActiveModificationMode != ModifyMode.Add)
            {
                SelectedItem = null;
            }

            // Timed events label the identifier "Tag" and riding events "Brand".
            ScreenTagBrandLabel = IsTimedEvent ? "Tag" : "Brand";
            NotifyOfPropertyChange(() => IsTimedEvent);
            NotifyOfPropertyChange(() => IsRidingEvent);
            NotifyOfPropertyChange(() => EditSectionVisible);
            NotifyOfPropertyChange(() => SaveButtonIsDefault);
            NotifyOfPropertyChange(() => AddStockButtonVisible);
            NotifyOfPropertyChange(() => AddStockButtonIsDefault);

            SetEditStockFields(null, false, clearMessage);

            NotifyOfPropertyChange(() => StockCount);

            return true;
        }

        /// <summary>
        /// A model is added only if no loaded stock has the same StockId, so a repeated save does
        /// not duplicate the row. The view is not rebuilt here; callers reset StockCollectionView
        /// themselves. Returns true in every case.
        /// </summary>
        public bool AddStockToCollection(StockModel model, bool clearMessage)
        {
            if (StockListForRodeo == null) { StockListForRodeo = new List<StockModel>(); }
            if (StockListForRodeo.All(x => x.StockId != model.StockId))
            {
                StockListForRodeo.Add(model);
            }
            // Outside Add mode the new row becomes the selection; in Add mode the selection is
            // cleared so the form stays ready for the next entry.
            if (ActiveModificationMode != ModifyMode.Add)
            {
                SelectedItem = model;
            }
            else
            {
                if (SelectedItem != null)
                {
                    SelectedItem = null;
                }
            }

            ScreenTagBrandLabel = IsTimedEvent ? "Tag" : "Brand";
            NotifyOfPropertyChange(() => IsTimedEvent);
            NotifyOfPropertyChange(() => IsRidingEvent);
            NotifyOfPropertyChange(() => EditSectionVisible);
            NotifyOfPropertyChange(() => SaveButtonIsDefault);
            NotifyOfPropertyChange(() => AddStockButtonVisible);
            NotifyOfPropertyChange(() => AddStockButtonIsDefault);

            NotifyOfPropertyChange(() => StockCount);

            return true;
        }

        /// <summary>
        /// Numbers the rows from 1 in the order the view shows them. For example, with a filter
        /// showing three of ten rows, those three get 1, 2 and 3, and the hidden rows keep their
        /// previous numbers.
        /// </summary>
        public void AssignCreatedOrder()
        {
            var count = 1;

            foreach (StockModel stock in _stockCollectionView)
            {
                stock.CreatedOrder = count;
                count += 1;
            }
        }
        #endregion Caliburn Micro Events Handlers
        #region Event handlers
        /// <summary>
        /// A new rodeo only clears the search text here; the stock itself is reloaded by the rodeo
        /// path of the competition-changed handler.
        /// </summary>
        public override void Handle(RodeoChangedEvent message)
        {
            ResetSearch();
        }

        #endregion Event handlers
        /// <summary>
        /// Add keeps the form in add mode after each successful save; View returns to no active
        /// edit.
        /// </summary>
        public enum ScreenMode
        {
            Add,
            View
        }
        /// <summary>
        /// Add assigns new or unattached stock to the rodeo, Edit updates attached stock, and None
        /// means no edit is active, for example with several rows selected.
        /// </summary>
        public enum ModifyMode
        {
            Add,
            Edit,
            None
        }

        /// <summary>
        /// Carries the saved stock, the final service response and the mode from SaveBackground to
        /// SaveBackgroundCompleted.
        /// </summary>
        private class SaveResponse
        {
            public StockModel Stock { get; set; }
            public ServiceResponse<int> Response { get; set; }
            public ModifyMode Mode { get; set; }
        }

        /// <summary>
        /// Captured by Save on the UI side, so the background save uses the mode and events as they
        /// were when Save was pressed.
        /// </summary>
        private class SaveData
        {
            public StockModel Stock { get; set; }
            public bool StockExists { get; set; }
            public Stock ExistingStock { get; set; }
            public ModifyMode Mode { get; set; }
            public List<EventIds> EventIds { get; set; }
        }
    }
}
