/*
 * Backs an add-or-edit stock dialog. It holds the editable fields of one StockModel and the choice
 * lists for delivery type, animal type, inspected status and contractor, and it raises a
 * property-change notice on every set so bound views refresh. Each constructor starts LoadData,
 * which fills the lists and picks their defaults, and keeps that task so SetStock can await it
 * before copying a given stock into the fields. Values a list does not accept fall back to the
 * selection made when the lists were filled. The title and button wording follow whether the stock
 * has a positive StockId.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Jalranor.Common.Enum;
    using Jalranor.SecretarySystem.Client.Models;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Models;
    using Jalranor.Common.Util;

    /// <summary>
    /// A dialog view model whose services come either from the Caliburn.Micro container or from the
    /// caller; CanClose depends on a Stock being set.
    /// </summary>
    public class StockViewModel : ViewModelBase, IDialogViewModel
    {
        #region Backing fields ------------------------------------------------------------------

        /// <summary>
        /// Rodeo whose contractors are listed; GetContractors reads this value, so it must be set
        /// before a contractor refetch.
        /// </summary>
        private int _rodeoId;

        private EventIds _eventId;

        private StockModel _stock;

        private string _name;

        private string _brand;

        private ICollection<ContractorModel> _contractors;

        private SelectionModelBase<DeliveryType> _selectedDeliveryType;

        private SelectionModelBase<AnimalTypeIds> _selectedAnimalType;

        private SelectionModelBase<StockInspectedStatus> _selectedInspectedStatus;

        private ContractorModel _selectedContractor;

        private string _buttonText;

        /// <summary>
        /// Task of the constructor's first load, kept so SetStock can await it; LoadInit does not
        /// replace it.
        /// </summary>
        private Task _initialLoad;

        #endregion

        #region Constructor ---------------------------------------------------------------------

        /// <summary>
        /// Resolves its services from the IoC container, then starts the first load without
        /// awaiting it, so the lists may still be filling when the constructor returns.
        /// </summary>
        public StockViewModel()
        {
            this.StockService = IoC.Get<IStockService>();
            this.ContractorService = IoC.Get<IContractorService>();
            this.WindowManager = IoC.Get<IWindowManager>();
            // The choice collections are created once and later only cleared and refilled, so
            // views bound to them keep the same instances.
            this.DeliveryTypes = new ObservableCollection<SelectionModelBase<DeliveryType>>();
            this.AnimalTypes = new ObservableCollection<SelectionModelBase<AnimalTypeIds>>();
            this.InspectedStatusTypes = new ObservableCollection<SelectionModelBase<StockInspectedStatus>>();

            this.ButtonText = "Save";
            this.Title = "Add Stock";

            // RodeoId is still 0 here, so this first load fetches the contractors for rodeo 0.
            var task = this.LoadData(new StockModel { RodeoId = this.RodeoId }, true);
            task.ContinueWith(callback => { });
            this._initialLoad = task;
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but with the services supplied by the
        /// caller instead of the container.
        /// </summary>
        public StockViewModel(IStockService stockService, IContractorService contractorService, IWindowManager windowManager)
        {
            this.StockService = stockService;
            this.ContractorService = contractorService;
            this.WindowManager = windowManager;
            this.Title = "Add Stock";
            this.ButtonText = "Save";

            this.DeliveryTypes = new ObservableCollection<SelectionModelBase<DeliveryType>>();
            this.AnimalTypes = new ObservableCollection<SelectionModelBase<AnimalTypeIds>>();
            this.InspectedStatusTypes = new ObservableCollection<SelectionModelBase<StockInspectedStatus>>();

            var task = this.LoadData(new StockModel { RodeoId = this.RodeoId }, true);
            task.ContinueWith(callback => { });
            this._initialLoad = task;
        }

        /// <summary>
        /// Waits for the constructor's load, reuses its choice lists, refetches contractors only when
        /// the stock's rodeo differs, and switches the values and wording to the given stock.
        /// </summary>
        public async Task SetStock(StockModel stock)
        {
            // Awaiting first keeps the later LoadData from running before the lists and default
            // selections exist. Example: after the first load RodeoId is 0; a stock with RodeoId 7
            // sets RodeoId to 7 and fetches that rodeo's contractors, while a null stock or one
            // with RodeoId 0 skips the fetch.
            await this._initialLoad;
            if ((stock?.RodeoId ?? 0) != this.RodeoId)
            {
                this.RodeoId = stock?.RodeoId ?? 0;
                await this.GetContractors();
            }

            // Passing false keeps the enum lists and their current selections, which LoadData uses
            // as fallbacks.
            await this.LoadData(stock, false);
        }

        #endregion Constructor

        #region Properties ----------------------------------------------------------------------

        private IStockService StockService { get; }

        private IContractorService ContractorService { get; }

        public StockModel Stock
        {
            get => this._stock;
            set
            {
                this._stock = value;
                this.NotifyOfPropertyChange(() => this.Stock);
            }
        }

        public int RodeoId
        {
            get => this._rodeoId;
            set
            {
                this._rodeoId = value;
                this.NotifyOfPropertyChange(() => this.RodeoId);
            }
        }

        public EventIds EventId
        {
            get => this._eventId;
            set
            {
                this._eventId = value;
                this.NotifyOfPropertyChange(() => this.EventId);
            }
        }

        public string Name
        {
            get => this._name;
            set
            {
                this._name = value;
                this.NotifyOfPropertyChange(() => this.Name);
            }
        }

        public string Brand
        {
            get => this._brand;
            set
            {
                this._brand = value;
                this.NotifyOfPropertyChange(() => this.Brand);
            }
        }

        public ICollection<ContractorModel> Contractors
        {
            get => this._contractors;
            set
            {
                this._contractors = value;
                this.NotifyOfPropertyChange(() => this.Contractors);
            }
        }

        public ContractorModel SelectedContractor
        {
            get => this._selectedContractor;
            set
            {
                this._selectedContractor = value;
                this.NotifyOfPropertyChange(() => this.SelectedContractor);
            }
        }

        public string ButtonText
        {
            get => this._buttonText;
            set
            {
                this._buttonText = value;
                this.NotifyOfPropertyChange(() => this.ButtonText);
            }
        }

        private IWindowManager WindowManager { get; set; }

        public SelectionModelBase<AnimalTypeIds> SelectedAnimalType
        {
            get => this._selectedAnimalType;
            set
            {
                this._selectedAnimalType = value;
                this.NotifyOfPropertyChange(() => this.SelectedAnimalType);
            }
        }

        public ObservableCollection<SelectionModelBase<DeliveryType>> DeliveryTypes { get; }

        public SelectionModelBase<DeliveryType> SelectedDeliveryType
        {
            get => this._selectedDeliveryType;
            set
            {
                this._selectedDeliveryType = value;
                this.NotifyOfPropertyChange(() => this.SelectedDeliveryType);
            }
        }

        public SelectionModelBase<StockInspectedStatus> SelectedInspectedStatus
        {
            get => this._selectedInspectedStatus;
            set
            {
                this._selectedInspectedStatus = value;
                this.NotifyOfPropertyChange(() => this.SelectedInspectedStatus);
            }
        }

        public ObservableCollection<SelectionModelBase<AnimalTypeIds>> AnimalTypes { get; }

        public ObservableCollection<SelectionModelBase<StockInspectedStatus>> InspectedStatusTypes { get; }

        #endregion Properties

        #region Methods -------------------------------------------------------------------------

        /// <summary>
        /// Refills DeliveryTypes through the shared enum helper, passing IsDeliveryTypeEnabled as
        /// both predicates. It then selects Dropped as the default; the selection is null if
        /// Dropped is not in the list.
        /// </summary>
        private void GetDeliveryTypes()
        {
            this.DeliveryTypes.Clear();
            SelectionModelBase<DeliveryType>.GetListForEnum(DeliveryType.Dropped, IsDeliveryTypeEnabled, IsDeliveryTypeEnabled)
                                            .ForEach(x =>
                                                     {
                                                         this.DeliveryTypes.Add(x);
                                                     });

            this.SelectedDeliveryType = this.DeliveryTypes.FirstOrDefault(x => x.SelectionItem.Equals(DeliveryType.Dropped));
        }

        /// <summary>
        /// Same pattern as GetDeliveryTypes, using the animal-type predicate and Mixed as the
        /// default.
        /// </summary>
        private void GetAnimalTypes()
        {
            this.AnimalTypes.Clear();
            SelectionModelBase<AnimalTypeIds>.GetListForEnum(AnimalTypeIds.Mixed, IsAnimalTypeEnabled, IsAnimalTypeEnabled).ForEach(x =>
            {
                this.AnimalTypes.Add(x);
            });

            this.SelectedAnimalType = this.AnimalTypes.FirstOrDefault(x => x.SelectionItem.Equals(AnimalTypeIds.Mixed));
        }

        /// <summary>
        /// Same pattern again, using the inspected-status predicate and NotInspected as the
        /// default.
        /// </summary>
        private void GetInspectedStatuses()
        {
            this.InspectedStatusTypes.Clear();
            SelectionModelBase<StockInspectedStatus>.GetListForEnum(StockInspectedStatus.NotInspected, IsInspectedStatusEnabled, IsInspectedStatusEnabled).ForEach(x =>
            {
                this.InspectedStatusTypes.Add(x);
            });

            this.SelectedInspectedStatus = this.InspectedStatusTypes.FirstOrDefault(x => x.SelectionItem.Equals(StockInspectedStatus.NotInspected));
        }

        /// <summary>
        /// Only Dropped, Gathered, Gate and Unassigned pass and any other value returns false, so
        /// LoadData ignores a stock's delivery type outside these four.
        /// </summary>
        private static bool IsDeliveryTypeEnabled(DeliveryType deliveryType)
        {
            bool status = false;

            switch (deliveryType)
            {
                case DeliveryType.Dropped:
                case DeliveryType.Gathered:
                case DeliveryType.Gate:
                case DeliveryType.Unassigned:
                {
                    status = true;
                    break;
                }
                default:
                    break;
            }

            return status;
        }

        /// <summary>
        /// Only Bison, Cattle, Horse, Mixed and Other pass; for any other stock value LoadData
        /// keeps the current animal-type selection.
        /// </summary>
        private static bool IsAnimalTypeEnabled(AnimalTypeIds animalType)
        {
            bool status = false;

            switch (animalType)
            {
                case AnimalTypeIds.Bison:
                case AnimalTypeIds.Cattle:
                case AnimalTypeIds.Horse:
                case AnimalTypeIds.Mixed:
                case AnimalTypeIds.Other:
                {
                    status = true;
                    break;
                }
                default:
                    break;
            }

            return status;
        }


        /// <summary>
        /// Accepts every status, so LoadData always takes a non-null stock's InspectedStatus.
        /// </summary>
        private static bool IsInspectedStatusEnabled(StockInspectedStatus inspectedStatus)
        {
            return true;
        }

        /// <summary>
        /// Refills the lists and contractors and clears the fields. RodeoId ends at 0 and the
        /// wording at Add Stock and Add.
        /// </summary>
        public async Task LoadInit()
        {
            await this.LoadData(null, true);
        }

        /// <summary>
        /// When loadDropDowns is true, contractors are fetched before RodeoId is taken from the
        /// stock, so they belong to the previous RodeoId. SetStock therefore sets RodeoId itself
        /// before any refetch.
        /// </summary>
        private async Task LoadData(StockModel stock, bool loadDropDowns)
        {
            if (loadDropDowns)
            {
                await this.GetContractors();
                this.GetDeliveryTypes();
                this.GetAnimalTypes();
                this.GetInspectedStatuses();
            }

            this.RodeoId = stock?.RodeoId ?? 0;

            this.Stock = stock;
            this.EventId = stock?.EventId ?? EventIds.Unknown;
            // Each selection takes the stock's value when it passes the matching predicate, and
            // otherwise the current selection's item. Example: a stock whose AnimalTypeId fails
            // IsAnimalTypeEnabled keeps the current pick, which is Mixed after a fresh list load.
            // A value that is not in the list gives null.
            this.SelectedAnimalType = this.AnimalTypes.FirstOrDefault(x => x.SelectionItem == (stock != null && IsAnimalTypeEnabled(stock.AnimalTypeId) ? stock.AnimalTypeId : this.SelectedAnimalType.SelectionItem));
            this.SelectedInspectedStatus = this.InspectedStatusTypes.FirstOrDefault(x => x.SelectionItem == (stock != null && IsInspectedStatusEnabled(stock.InspectedStatus) ? stock.InspectedStatus : this.SelectedInspectedStatus.SelectionItem));
            // A stock's name and brand go through SafeTrim; a null stock sets both fields to empty
            // strings.
            this.Name = stock != null ? StringUtil.SafeTrim(stock.Name) : string.Empty;
            this.Brand = stock != null ? StringUtil.SafeTrim(stock.Brand) : string.Empty;
            this.SelectedDeliveryType = this.DeliveryTypes.FirstOrDefault(x => x.SelectionItem == (stock != null && IsDeliveryTypeEnabled(stock.DeliveryType) ? stock.DeliveryType : this.SelectedDeliveryType.SelectionItem));
            // The placeholder contractor with ContractorId 0 is chosen for a null stock or a stock
            // whose ContractorId is 0. An ID that is not in the list gives null.
            this.SelectedContractor = this.Contractors.FirstOrDefault(x => x.ContractorId == (stock != null ? stock.ContractorId : 0));

            // A positive StockId marks an existing stock and gives Edit Stock with Save. Anything
            // else, including a null stock, gives Add Stock with Add.
            this.Title = $"{((this.Stock != null && this.Stock.StockId > 0) ? "Edit" : "Add")} Stock";
            this.ButtonText = (this.Stock != null && this.Stock.StockId > 0) ? "Save" : "Add";
        }

        /// <summary>
        /// Builds the contractor list with a blank placeholder first, then appends the service's
        /// contractors for the current RodeoId. A null or empty result leaves only the placeholder,
        /// and the method returns true on every path that completes.
        /// </summary>
        private async Task<bool> GetContractors()
        {
            // This entry with ContractorId 0 is what LoadData selects when no contractor is set.
            List<ContractorModel> contractorModels = new List<ContractorModel>
                                                     {
                                                         new ContractorModel
                                                         {
                                                             ContractorId = 0,
                                                             Name = string.Empty,
                                                             City = string.Empty,
                                                             Initials = string.Empty,
                                                             ContractorType = StockContractorTypeIds.Unknown,
                                                             LegacyContractorID = 0,
                                                             StateId = StateIds.Idaho
                                                         }
                                                     };

            ICollection<ContractorModel> contractors = await this.ContractorService.GetListForRodeoAsync(this.RodeoId, null);
            if (contractors != null && contractors.Count > 0)
            {
                contractorModels.AddRange(contractors);
            }

            this.Contractors = contractorModels;

            return true;
        }

        #endregion Methods

        #region IDialogViewModel methods

        /// <summary>
        /// True only while Stock is not null, so a null Stock, as after LoadInit, gives false.
        /// </summary>
        bool IDialogViewModel.CanClose => this.Stock != null;

        /// <summary>
        /// Always true.
        /// </summary>
        public bool CanCancel => true;

        public void Save()
        {
        }

        #endregion
    }
}
