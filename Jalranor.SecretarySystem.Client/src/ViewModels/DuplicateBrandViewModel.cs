using System.Collections.Generic;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Windows.Input;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// The Duplicate Brand View
    /// </summary>
    /// <seealso cref="Jalranor.SecretarySystem.Client.ViewModels.ViewModelBase" />
    public class DuplicateBrandViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// The stock list
        /// </summary>
        private BindableCollection<DrawMaintenanceItemModel> _stockList;
        /// <summary>
        /// The stock row preselected by the caller. Nothing in this class reads it.
        /// </summary>
        private DrawMaintenanceItemModel _defaultSelectedStock;
        private DrawMaintenanceItemModel _selectedStock;
        /// <summary>
        /// Only the constructor that takes an aggregator sets this field. Without it, HandleKey
        /// throws when Return is pressed with a stock selected.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// This constructor leaves _eventAggregator null.
        /// </summary>
        public DuplicateBrandViewModel()
        {
            this.Title = "Duplicate Stock Brand";
        }
        /// <summary>
        /// Gets or sets the stock list.
        /// </summary>
        /// <value>
        /// The stock list.
        /// </value>
        public BindableCollection<DrawMaintenanceItemModel> StockList
        {
            get
            {
                if (_stockList == null)
                {
                    _stockList = new BindableCollection<DrawMaintenanceItemModel>();
                }

                return _stockList;
            }

            set
            {
                _stockList = value;
                NotifyOfPropertyChange("StockList");
            }
        }

        public DrawMaintenanceItemModel DefaultSelectedStock
        {
            get { return _defaultSelectedStock; }
            set
            {
                _defaultSelectedStock = value;
                NotifyOfPropertyChange("DefaultSelectedStock");
            }
        }

        public DrawMaintenanceItemModel SelectedStock
        {
            get { return _selectedStock; }
            set
            {
                _selectedStock = value;
                NotifyOfPropertyChange("SelectedStock");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Duplicate Brand view can close.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can close; otherwise, <c>false</c>.
        /// </value>
        bool IDialogViewModel.CanClose => true;

        /// <summary>
        /// Gets a value indicating whether this instance can cancel.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can cancel; otherwise, <c>false</c>.
        /// </value>
        public bool CanCancel => true;

        public DuplicateBrandViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            this.Title = "Duplicate Stock Brand";
        }


        /// <summary>
        /// Selects the first stock and moves focus to the stock grid, but only when the list has
        /// items. It always returns true, even when the list is empty.
        /// </summary>
        public bool LoadData()
        {
            if (StockList.Count > 0)
            {
                SelectedStock = StockList[0];
                NotifyOfPropertyChange(() => StockList);

                // The string must match the grid's name in the view, or focus is not set.
                Helpers.FocusManager.SetFocus(this, "ParentStockGrid");
            }
            return true;
        }

        /// <summary>
        /// Sets the stock list.
        /// </summary>
        /// <param name="items">The items.</param>
        public void SetStock(List<DrawMaintenanceItemModel> items)
        {
            // The contents are replaced in place, so the collection the view is bound to stays the
            // same instance.
            StockList.Clear();
            StockList.AddRange(items);
        }

        /// <summary>
        /// Called when [grid loaded].
        /// </summary>
        public void OnGridLoaded()
        {
            // Selects the first row again once the grid has loaded, in case the grid changed the
            // selection while it was being built.
            if (StockList.Count > 0)
            {
                SelectedStock = StockList[0];
            }
        }

        /// <summary>
        /// Handles the key.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        public void HandleKey(KeyEventArgs e)
        {
            // Return closes the popup only when a stock is selected. Marking the key handled keeps
            // the grid from also acting on Return.
            if (SelectedStock != null && e.Key == Key.Return)
            {
                this._eventAggregator.PublishOnUIThread(new PopupCloseEvent(true));
                e.Handled = true;
            }
        }
    }
}
