/*
 * Backs a WPF grid of contractors for a rodeo screen. It loads contractor records from the
 * contractor service, choosing the query from RodeoId and ContractorTypes, and wraps each record
 * in a ContractorViewModel. The list is shown through a lazily built, filterable collection view.
 * Drag-and-drop (GongSolutions IDropTarget) and context-menu commands assign contractors to the
 * rodeo as Primary or Sub, remove them, or delete them entirely. Status text, selection, list
 * changes and drag state are published through the event aggregator. After each load, Contractors
 * is replaced and the cached collection view is dropped so it is rebuilt over the new collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Derives from ViewModelBase, which supplies EventAggregator, Title and AskYesNoQuestion. Also
    /// acts as the drop handler for its grid, so one instance both shows a list and reacts to items
    /// dragged onto it.
    /// </summary>
    public class ContractorListViewModel : ViewModelBase, IDropTarget
    {
        #region Fields

        /// <summary>
        /// Required number of assigned contractors; zero or less turns off the MinCountMessage
        /// warning.
        /// </summary>
        private int _minCount;
        private int _rodeoId;
        private bool _onlyShowStockNotAssignedToRodeo;
        /// <summary>
        /// The four drag/drop flags are set in pairs by the constructor: the outside pair from one
        /// argument and the within pair from the other.
        /// </summary>
        private bool _allowDragOutsideSelf;
        private bool _allowDragWithinSelf;
        private bool _allowDropFromOutsideSelf;
        private bool _allowDropWithinSelf;
        private List<StockContractorTypeIds> _contractorTypes;
        private ObservableCollection<ContractorViewModel> _contractors;
        private ContractorViewModel _selectedItem;
        private string _filter;
        /// <summary>
        /// Cached default view over Contractors. It is built on first read of
        /// ContractorCollectionView and set back to null after every load so the next read rebuilds
        /// it over the new collection.
        /// </summary>
        private ICollectionView _contractorCollectionView;
        private string _message;
        private bool _isLoading;
        /// <summary>
        /// Set by LoadInit so that a repeat activation returns early.
        /// </summary>
        private bool _loadedAlreadyFired;

        #endregion Fields


        #region Constructor

        /// <summary>
        /// Stores the list configuration and services, then subscribes to the event aggregator.
        /// OnActivate subscribes again each time the screen is activated.
        /// </summary>
        public ContractorListViewModel(
            List<StockContractorTypeIds> contractorTypes,
            bool onlyShowStockNotAssignedToRodeo,
            int minCount,
            bool allowDragAndDropOutsideSelf,
            bool allowDragAndDropWithinSelf,
            IStockService stockService,
            IContractorService contractorService,
            IWindowManager windowManger)
        {
            ContractorTypes = contractorTypes;
            OnlyShowStockNotAssignedToRodeo = onlyShowStockNotAssignedToRodeo;
            MinCount = minCount;

            // allowDragAndDropOutsideSelf enables both dragging items out of this list and
            // accepting drops from other lists.
            AllowDragOutsideSelf = allowDragAndDropOutsideSelf;
            AllowDropFromOutsideSelf = allowDragAndDropOutsideSelf;
            AllowDropWithinSelf = allowDragAndDropWithinSelf;
            AllowDragWithinSelf = allowDragAndDropWithinSelf;
            
            StockService = stockService;
            ContractorService = contractorService;
            WindowManager = windowManger;

            EventAggregator.Subscribe(this);
        }

        #endregion Constructor


        #region Properties

        public int MinCount
        {
            get { return _minCount; }
            set
            {
                _minCount = value;
                NotifyOfPropertyChange("MinCount");
                // MinCountMessage is computed from _minCount, so the binding must be told to
                // re-read it.
                NotifyOfPropertyChange(() => MinCountMessage);
            }
        }

        /// <summary>
        /// Returns empty when no minimum applies or enough contractors are loaded; a null
        /// Contractors counts as too few. For example, with OnlyShowStockNotAssignedToRodeo true,
        /// MinCount 2 and one contractor, it returns "Please assign at least 2 Available
        /// Contractor". TrimEnd removes every trailing 's' from GridTitle.
        /// </summary>
        public string MinCountMessage
        {
            get
            {
                if (_minCount <= 0)
                {
                    return string.Empty;
                }
                if (Contractors != null && Contractors.Count >= _minCount)
                {
                    return string.Empty;
                }
                return string.Format("Please assign {0} {1}", _minCount == 1 ? "a" : "at least " + _minCount, GridTitle.TrimEnd('s'));
            }
        }

        public string Filter
        {
            get
            {
                // A null filter is reported as empty, so callers never see null.
                if (string.IsNullOrEmpty(_filter))
                {
                    return string.Empty;
                }

                return _filter;
            }
            set
            {
                // Only a changed value re-filters the view, which avoids a refresh on every
                // identical binding write.
                if (_filter != value)
                {
                    _filter = value;

                    NotifyOfPropertyChange("Filter");
                    // Refresh re-runs ItemsFilter over every contractor. The count notification
                    // then updates the "showing x of y" text.
                    ContractorCollectionView.Refresh();
                    NotifyOfPropertyChange(()=> ContractorCollectionView);
                    NotifyOfPropertyChange(()=> ContractorCount);
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange("IsLoading");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange("Message");
                // Every assignment, including repeating the same text, is also published as a
                // ContractorListMessageEvent so a host screen can show the status.
                EventAggregator.Publish(new ContractorListMessageEvent(_message));
            }
        }

        public bool OnlyShowStockNotAssignedToRodeo
        {
            get { return _onlyShowStockNotAssignedToRodeo; }
            set
            {
                _onlyShowStockNotAssignedToRodeo = value;
                NotifyOfPropertyChange("OnlyShowStockNotAssignedToRodeo");
                // GridTitle's first branch depends on this flag.
                NotifyOfPropertyChange(() => GridTitle);
            }
        }

        public bool AllowDragOutsideSelf
        {
            get { return _allowDragOutsideSelf; }
            set
            {
                _allowDragOutsideSelf = value;
                NotifyOfPropertyChange("AllowDragOutsideSelf");
            }
        }
        public bool AllowDragWithinSelf
        {
            get { return _allowDragWithinSelf; }
            set
            {
                _allowDragWithinSelf = value;
                NotifyOfPropertyChange("AllowDragWithinSelf");
            }
        }
        public bool AllowDropFromOutsideSelf
        {
            get { return _allowDropFromOutsideSelf; }
            set
            {
                _allowDropFromOutsideSelf = value;
                NotifyOfPropertyChange("AllowDropFromOutsideSelf");
            }
        }
        public bool AllowDropWithinSelf
        {
            get { return _allowDropWithinSelf; }
            set
            {
                _allowDropWithinSelf = value;
                NotifyOfPropertyChange("AllowDropWithinSelf");
            }
        }

        /// <summary>
        /// Returns null until Contractors is set. On first build it hooks CurrentChanged and
        /// installs ItemsFilter. GetDefaultView returns the default view shared by all bindings to
        /// the same collection instance, so the filter applies to each of them.
        /// </summary>
        public ICollectionView ContractorCollectionView
        {
            get
            {
                if (_contractorCollectionView == null && Contractors != null)
                {
                    _contractorCollectionView = CollectionViewSource.GetDefaultView(Contractors);
                    if (_contractorCollectionView != null)
                    {
                        _contractorCollectionView.CurrentChanged += ViewItemSelectionChanged;
                        _contractorCollectionView.Filter = ItemsFilter;
                        _contractorCollectionView.Refresh();

                        NotifyOfPropertyChange("ContractorCollectionView");
                        NotifyOfPropertyChange(() => ContractorCount);
                    }
                }
                return _contractorCollectionView;
            }
        }

        /// <summary>
        /// Compares the filtered view count with the full collection count. With 10 contractors and
        /// a filter that matches 3, it returns "Entries: showing 3 of 10"; with no filter it
        /// returns "Entries: 10". The cast relies on the default view of an ObservableCollection
        /// being a CollectionView, whose Count is the filtered count.
        /// </summary>
        public string ContractorCount
        {
            get
            {
                if ((ContractorCollectionView != null ? ((CollectionView)ContractorCollectionView).Count : 0) != (Contractors != null ? Contractors.Count : 0))
                {
                    return string.Format("Entries: showing {0} of {1}",
                        (ContractorCollectionView != null ? ((CollectionView)ContractorCollectionView).Count : 0),
                        (Contractors != null ? Contractors.Count : 0));
                }
                return string.Format("Entries: {0}",
                    (ContractorCollectionView != null ? ((CollectionView)ContractorCollectionView).Count : 0));
            }
        }
        /// <summary>
        /// Precedence: the "available" flag first, then a single configured type, then any list
        /// that contains Sub, else a fallback. For a single type, Primary uses its description
        /// alone, Sub adds "s", and any other type adds " Contractors".
        /// </summary>
        public string GridTitle
        {
            get
            {
                if (OnlyShowStockNotAssignedToRodeo)
                {
                    return "Available Contractors";
                }

                if (ContractorTypes != null && ContractorTypes.Count == 1)
                {
                    return string.Format("{0}{1}", ContractorTypes[0].GetDescription(),
                        ContractorTypes[0] == StockContractorTypeIds.Primary
                            ? string.Empty
                            : ContractorTypes[0] == StockContractorTypeIds.Sub
                            || ContractorTypes[0] == StockContractorTypeIds.Sub
                            ? "s"
                            : " Contractors");
                }

                if (ContractorTypes != null && ContractorTypes.Count > 0
                    && ContractorTypes.Contains(StockContractorTypeIds.Sub))
                {
                    return "Sub Contractors";
                }

                return "Unknown Type Contractors";
            }
        }
        public List<StockContractorTypeIds> ContractorTypes
        {
            get { return _contractorTypes; }
            set
            {
                _contractorTypes = value;
                NotifyOfPropertyChange("ContractorTypes");
            }
        }

        /// <summary>
        /// Replacing the collection does not rebuild the cached view; the load methods reset
        /// _contractorCollectionView themselves.
        /// </summary>
        public ObservableCollection<ContractorViewModel> Contractors
        {
            get { return _contractors; }
            set
            {
                _contractors = value;
                NotifyOfPropertyChange("Contractors");
                NotifyOfPropertyChange(() => MinCountMessage);
            }
        }

        /// <summary>
        /// A non-null selection is stamped with this list as its source before the selection event
        /// is published, so receivers can tell which list it came from. Clearing the selection
        /// publishes nothing.
        /// </summary>
        public ContractorViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange("SelectedItem");
                if (_selectedItem != null)
                {
                    _selectedItem.SourceViewModel = this;
                    EventAggregator.Publish(new ContractorListItemSelectedEvent(SelectedItem));
                }
            }
        }

        private IStockService StockService { get; }
        private IContractorService ContractorService { get; }
        private IWindowManager WindowManager { get; set; }

        #endregion Properties


        #region Methods

        public void LoadInit()
        {
            if(_loadedAlreadyFired)
                return;

            _loadedAlreadyFired = true;
        }

        /// <summary>
        /// Chooses the query. A positive RodeoId with types asks for that rodeo's contractors of
        /// those types. A positive RodeoId without types asks for contractors not in that rodeo.
        /// Otherwise it asks for rodeo 0 with whatever ContractorTypes holds, which may be null.
        /// </summary>
        private async Task<ICollection<ContractorModel>> GetListOfContractors()
        {
            ICollection<ContractorModel> list;
            if (RodeoId > 0 && ContractorTypes != null && ContractorTypes.Count > 0)
            {
                list = await ContractorService.GetListForRodeoAsync(RodeoId, ContractorTypes);
            }
            else if (RodeoId > 0)
            {
                list = await ContractorService.GetListNotInRodeoAsync(RodeoId);
            }
            else
            {
                list = await ContractorService.GetListForRodeoAsync(0, ContractorTypes);
            }

            return list;
        }

        /// <summary>
        /// Used for initial data that has to take place after construction Ex: ReportViewers.
        /// </summary>
        /// <param name="list">The initial data</param>
        public void TakeData(List<ContractorModel> list)
        {
            // Each wrapper records the list type from GetListType at load time, so a later change
            // to ContractorTypes does not re-tag items already loaded.
            if (list != null)
            {
                Contractors = new ObservableCollection<ContractorViewModel>(list.Select((x) =>
                    new ContractorViewModel
                    {
                        Contractor = x,
                        SourceListType = GetListType(),
                        SourceViewModel = this,
                    }));
            }
            else
            {
                // A null list leaves an empty collection rather than null, so the count and
                // MinCountMessage logic still has something to read.
                if (Contractors != null)
                {
                    Contractors.Clear();
                }
                else
                {
                    Contractors = new ObservableCollection<ContractorViewModel>();
                }
            }

            // Dropping the cached view makes the getter rebuild it over the new Contractors
            // instance. Without this, the view would stay bound to the previous collection.
            _contractorCollectionView = null;
            ContractorCollectionView.Refresh();
            NotifyOfPropertyChange(() => Contractors);
            NotifyOfPropertyChange(() => ContractorCollectionView);
            NotifyOfPropertyChange(() => ContractorCount);
            NotifyOfPropertyChange(() => MinCountMessage);

            // The old selection pointed into the previous collection; setting it to null publishes
            // no selection event.
            SelectedItem = null;
        }

        /// <summary>
        /// Same branch rules as GetListOfContractors. For example, RodeoId 5 with [Sub] loads Sub
        /// contractors of rodeo 5, and RodeoId 5 with no types loads contractors outside rodeo 5.
        /// With no ContractorService the list stays null and the grid is emptied. IsLoading
        /// brackets the work, and the method returns true once it completes.
        /// </summary>
        public async Task<bool> LoadData()
        {
            IsLoading = true;

            ICollection<ContractorModel> list = null;

            if (ContractorService != null)
            {
                if (RodeoId > 0 && ContractorTypes != null && ContractorTypes.Count > 0)
                {
                    list = await ContractorService.GetListForRodeoAsync(RodeoId, ContractorTypes);
                }
                else if (RodeoId > 0)
                {
                    list = await ContractorService.GetListNotInRodeoAsync(RodeoId);
                }
                else
                {
                    list = await ContractorService.GetListForRodeoAsync(0, ContractorTypes);
                }
            }

            if (list != null)
            {
                Contractors = new ObservableCollection<ContractorViewModel>(list.Select((x) =>
                            new ContractorViewModel
                            {
                                Contractor = x,
                                SourceListType = GetListType(),
                                SourceViewModel = this,
                            }));
            }
            else
            {
                if (Contractors != null)
                {
                    Contractors.Clear();
                }
                else
                {
                    Contractors = new ObservableCollection<ContractorViewModel>();
                }
            }

            _contractorCollectionView = null;
            ContractorCollectionView.Refresh();
            NotifyOfPropertyChange(() => Contractors);
            NotifyOfPropertyChange(() => ContractorCollectionView);
            NotifyOfPropertyChange(() => ContractorCount);
            NotifyOfPropertyChange(() => MinCountMessage);

            SelectedItem = null;

            IsLoading = false;

            return true;
        }

        /// <summary>
        /// Two service steps run in order: save the contractor with its new type, then link the id
        /// returned by the save to this rodeo under that type. It stops at the first failure and
        /// shows that service's message. On success it publishes ContractorListChangedEvent so
        /// other lists reload.
        /// </summary>
        private async Task AddAsContractorType(ContractorViewModel contractorModel, StockContractorTypeIds type)
        {
            // The type is written onto the shared model before the save, so it stays changed even
            // if the save fails.
            contractorModel.Contractor.ContractorType = type; //set new ContractorType now that we're on another screen

            var cRet1 = await ContractorService.AddOrUpdate(contractorModel.Contractor);

            if (!cRet1.Success)
            {
                Message = cRet1.Message;
                return;
            }

            // The rodeo link uses the id returned by AddOrUpdate, not the id held on the model.
            var newId = cRet1.Result;

            var cRet2 = await ContractorService.AddToRodeo(newId, RodeoId, type);

            if (!cRet2.Success)
            {
                Message = cRet2.Message;
                return;
            }

            Message = string.Format("{0} added to {1}s", contractorModel.Contractor.Name.SafeTrim(),
                StockContractorTypeIds.Sub.GetDescription());

            EventAggregator.Publish(new ContractorListChangedEvent(StockContractorTypeIds.Unknown));
        }

        /// <summary>
        /// A null model only sets a message. A model with ContractorId 0 throws rather than calling
        /// the service. On success it publishes ContractorListChangedEvent so other lists reload.
        /// </summary>
        private async Task RemoveFromRodeo(ContractorViewModel contractorModel)
        {
            if (contractorModel != null)
            {
                if (contractorModel.Contractor.ContractorId == 0)
                {
                    throw new InvalidOperationException("ContractorId not set for remove operation");
                }

                var serviceResponse = await ContractorService.RemoveFromRodeo(contractorModel.Contractor.ContractorId, RodeoId);

                if (serviceResponse.Success)
                {
                    Message = string.Format("{0} removed from Rodeo", contractorModel.Contractor.Name.SafeTrim());
                    EventAggregator.Publish(new ContractorListChangedEvent(StockContractorTypeIds.Unknown));
                }
                else
                {
                    Message = serviceResponse.Message;
                }
            }
            else
            {
                Message = "No contractor is selected, cannot remove from Rodeo";
            }
        }

        /// <summary>
        /// Checks run in order: a selection exists, the cached StockCount is zero, for a full
        /// delete the stock service finds no stock, and the user confirms. Only then does the
        /// remove or delete run. Any exception reaching the outer catch is logged with a task type
        /// matching fullDelete and the RodeoId, and is shown in Message.
        /// </summary>
        public async Task Delete(bool fullDelete)
        {
            try
            {
                var contractor = SelectedItem?.Contractor;
                if (contractor == null)
                {
                    Message = string.Format("Please select a Contractor to {0}", fullDelete ? "delete" : "remove");
                    return;
                }

                if (contractor.StockCount > 0)
                {
                    Message = string.Format("{0} is currently assigned to {1} stock and cannot be {2}", contractor.Name.SafeTrim(), contractor.StockCount, fullDelete ? "deleted" : "removed");
                    return;
                }

                if (fullDelete)
                {
                    // Besides the cached StockCount, a full delete asks the stock service for
                    // every stock record of this contractor, passing null for both of its other
                    // arguments.
                    var rStock = await StockService.GetListForContractor(contractor.ContractorId, null, null);
                    if (!rStock.Success)
                    {
                        Message = string.Format("Error checking contractor's Stock: {0}", rStock.Message);
                        return;
                    }
                    if (rStock.Result != null && rStock.Result.Count > 0)
                    {
                        Message = string.Format("{0} is assigned to {1} stock records in the database and cannot be {2}", contractor.Name.SafeTrim(), rStock.Result.Count, fullDelete ? "deleted" : "removed");
                        return;
                    }
                }

                if (!AskYesNoQuestion("Delete Contractor?", fullDelete
                    ? string.Format("Are you sure you wish to permanently delete contractor '{0}' from the database? {1}This contractor will no longer be available to assign to other rodeos and ALL unassigned stock will be deleted.", contractor.Name.SafeTrim(), Environment.NewLine)
                    : string.Format("Are you sure you wish to remove contractor '{0}' from this rodeo?", contractor.Name.SafeTrim()),
                    200, 100))
                {
                    // Declining only reports the cancellation and resets the title; nothing is
                    // changed.
                    Message = string.Format("{0} cancelled", fullDelete ? "Delete" : "Remove");
                    Title = "Contractor Maintenance";
                    return;
                }

                Message = string.Format("{0} Contractor...", fullDelete ? "Deleting" : "Removing");
                Title = "Contractor Maintenance";

                // Starts as success so the full-delete branch can update it in place, while the
                // remove branch replaces it with the service response.
                ServiceResponse<int> sRet = new ServiceResponse<int> { Success = true, Message = string.Empty };

                if (fullDelete)
                {
                    try
                    {
                        // The record to delete is looked up again by name and initials, and the
                        // looked-up id is used rather than the selected item's id; an id of 0
                        // means no match.
                        var lookUp = await ContractorService.GetContractorByName(contractor.Name, contractor.Initials);

                        if (lookUp.ContractorId == 0)
                        {
                            sRet.Success = false;
                            sRet.Message = "Contractor record was not found to delete";
                            return;
                        }            

                        // The contractor's stock is deleted before the contractor record. Delete's
                        // return value counts as success only when greater than zero.
                        await StockService.DeleteStockForContractor(lookUp.ContractorId);

                        var iRet = await ContractorService.Delete(lookUp.ContractorId);
                        sRet.Success = iRet > 0 ? true : false;
                    }
                    catch (Exception ex)
                    {
                        // Errors here become a failed response, so they reach the "Error deleting"
                        // message below instead of the outer logging catch.
                        sRet.Success = false;    
                        sRet.Message = ex.Message;
                    }

                }
                else
                {
                    var id = contractor.ContractorId;
                    if (id == 0)
                    {
                        // This throw is caught by the outer catch, which logs it and sets Message.
                        throw new InvalidOperationException("ContractorId not set for Delete operation");
                    }

                    sRet = await ContractorService.RemoveFromRodeo(id, RodeoId);

                }

                if (sRet.Success)
                {
                    Message = string.Format("Contractor '{0}' successfully {1}", contractor.Name.SafeTrim(), fullDelete ? "deleted from database" : "removed from Rodeo");
                    // Other lists listen for this event to reload after the change.
                    EventAggregator.Publish(new ContractorListChangedEvent(StockContractorTypeIds.Unknown));
                }
                else
                {
                    Message = string.Format("Error {0} Contractor {1}: {2}", fullDelete ? "deleting" : "removing", contractor.Name.SafeTrim(), sRet.Message);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(fullDelete ? LogTaskType.DeleteContractorRecord : LogTaskType.RemoveContractorFromRodeo,
                    ex, string.Format("Error attempting to {0} Contractor: {1}", fullDelete ? "delete" : "remove", ex.Message), RodeoId);
                Message = string.Format("Error {0} Contractor: {1}", fullDelete ? "deleting" : "removing", ex.Message);
            }
        }

        /// <summary>
        /// Acts on SelectedItem; the source argument is not read.
        /// </summary>
        public async Task ContextMenuAddPrimary(object source)
        {
            await AddAsContractorType(SelectedItem, StockContractorTypeIds.Primary);
        }

        public async Task ContextMenuAddSub(object source)
        {
            await AddAsContractorType(SelectedItem, StockContractorTypeIds.Sub);
        }

        /// <summary>
        /// Resolves a ContractorStockViewModel from the IoC container and points it at the
        /// right-clicked contractor's rodeo and id. A source that is not a ContractorViewModel
        /// gives 0 for both. The stock is loaded before a modal Ok-only dialog, at least 500 by
        /// 500, is shown.
        /// </summary>
        public async Task ContextMenuShowStock(object source)
        {
            var vm = IoC.Get<ContractorStockViewModel>();
            var contractor = source is ContractorViewModel
                ? (source as ContractorViewModel).Contractor
                : null;
            vm.RodeoId = contractor != null ? contractor.RodeoId : 0;
            vm.ContractorId = contractor != null ? contractor.ContractorId : 0;
            vm.Title = "Contractor Stock";

            await vm.LoadData();

            var dialog = IoC.Get<DialogViewModel>();
            dialog.Content = vm;
            dialog.Title = vm.Title;
            dialog.MinWidth = 500;
            dialog.MinHeight = 500;
            dialog.DialogButtonType = DialogButtonType.Ok;
            WindowManager.ShowDialog(dialog);
        }

        /// <summary>
        /// Goes straight to RemoveFromRodeo, so unlike Delete(false) there is no confirmation
        /// prompt and no stock check.
        /// </summary>
        public async Task ContextMenuDelete(object source)
        {
            await RemoveFromRodeo(SelectedItem);
        }
        /// <summary>
        /// Uses the full Delete path, with its stock checks and confirmation prompt.
        /// </summary>
        public async Task ContextMenuFullDelete(object source)
        {
            await Delete(true);
        }
        /// <summary>
        /// Data that is not a ContractorViewModel is ignored. An "available" list (the flag set, or
        /// no types) treats a drop as taking the contractor out of the rodeo, but only when RodeoId
        /// is positive. Any other list assigns the contractor: exactly [Primary] gives Primary, and
        /// any other type set, such as [Primary, Sub], gives Sub.
        /// </summary>
        private async Task Drop(object data)
        {
            if (!(data is ContractorViewModel droppedItem)) return;

            if (OnlyShowStockNotAssignedToRodeo 
                || ContractorTypes == null 
                || ContractorTypes.Count == 0)
            {
                if (RodeoId > 0)
                {
                    await RemoveFromRodeo(droppedItem);
                }
            }
            else
            {
                if (ContractorTypes.Count == 1 && ContractorTypes[0] == StockContractorTypeIds.Primary)
                {
                    await AddAsContractorType(droppedItem, StockContractorTypeIds.Primary);
                }
                else
                {
                    await AddAsContractorType(droppedItem, StockContractorTypeIds.Sub);
                }
            }
        }

        private void ViewItemSelectionChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// An item passes if its trimmed initials or name contains the filter, compared in upper
        /// case. For example, the filter "jo" matches the name "John Smith". An empty filter lets
        /// every item through.
        /// </summary>
        private bool ItemsFilter(object sender)
        {
            var retValue = true;
            if (Filter != null && Filter != string.Empty)
            {
                retValue = ((sender as ContractorViewModel).Contractor.Initials.SafeTrim().ToUpper().Contains(Filter.ToUpper()))
                           || ((sender as ContractorViewModel).Contractor.Name.SafeTrim().ToUpper().Contains(Filter.ToUpper()));
            }

            return retValue;
        }

        /// <summary>
        /// Follows the same precedence as GridTitle. For example, [Primary] gives Primary,
        /// [Primary, Sub] gives Sub, and an empty or null list gives Unknown.
        /// </summary>
        private StockContractorTypeIds GetListType()
        {
            if(OnlyShowStockNotAssignedToRodeo)
            {
                return StockContractorTypeIds.Unknown;
            }

            if (ContractorTypes != null && ContractorTypes.Count == 1)
            {
                return ContractorTypes[0];
            }

            if (ContractorTypes != null && ContractorTypes.Count > 0
                    && ContractorTypes.Contains(StockContractorTypeIds.Sub))
            {
                return StockContractorTypeIds.Sub;
            }
            
            return StockContractorTypeIds.Unknown;

        }

        #region DropTarget Members
        /// <summary>
        /// Publishes a drag-in-progress event on every DragOver call. A highlight and the Copy
        /// effect are set only when a ContractorViewModel is over a target item or collection that
        /// differs from the source collection. Otherwise Effects is left unchanged.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            EventAggregator.Publish(new ContractorDragStatusEvent(true));
            var sourceItem = dropInfo.Data as ContractorViewModel;
            var targetItem = dropInfo.TargetItem as ContractorViewModel;
            if (sourceItem != null && (targetItem != null || dropInfo.TargetCollection != null))
            {
                if (!Equals(dropInfo.DragInfo.SourceCollection, dropInfo.TargetCollection))
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Publishes the end of the drag, then starts the async Drop without awaiting it. The
        /// continuation does nothing, so this handler returns before the service calls finish.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            EventAggregator.Publish(new ContractorDragStatusEvent(false));
            Drop(dropInfo.Data).ContinueWith(callback =>
                {
                    return;
                });

        }

        #endregion DropTarget Members
        /// <summary>
        /// Subscribes again on every activation and runs LoadInit before the base activation logic.
        /// </summary>
        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            LoadInit();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Unsubscribing stops an inactive list from reacting to published events until it is
            // activated again.
            EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        #endregion Methods

    }
}
