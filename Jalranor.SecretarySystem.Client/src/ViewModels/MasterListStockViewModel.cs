/*
 * Runs a dialog for picking stock that is not yet attached to the rodeo from the master stock
 * list. LoadData fetches stock for RodeoId and the set EventIds, drops attached entries, sorts by
 * contractor and brand, and wraps each one in a MasterListStockItem. Each item's selection changes
 * are relayed up so the count text and CanClose stay current. The items are shown through the WPF
 * default collection view, which the Filter property narrows by text search. SelectedStock returns
 * the chosen models. ContractorViewModel is a separate holder that turns a contractor and the list
 * it came from into context-menu captions, visibility and enablement.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    // Services.X names the services assembly's namespace, not Client.Services.
    using Services = Jalranor.SecretarySystem.Services;

	public class MasterListStockViewModel : ViewModelBase, IDialogViewModel
	{
		/// <summary>
		/// Null until LoadData runs. NoStockAvailable relies on null meaning not loaded and empty
		/// meaning loaded with nothing eligible.
		/// </summary>
		List<MasterListStockItem> _stockList;
		ICollectionView _stockCollectionView;
		string _filter;

		private IStockService StockService { get; }

		public MasterListStockViewModel(IStockService stockService)
		{
			StockService = stockService;

			Title = "Add Stock from Master List";
		}

		public List<EventIds> EventIds { get; set; }

		public ICollectionView StockCollectionView {
			get => _stockCollectionView;
			private set {
				_stockCollectionView = value;
				NotifyOfPropertyChange(nameof(StockCollectionView));
			}
		}

		/// <summary>
		/// Rebuilt on every read from the IsSelected flags, so it is an empty list, never null,
		/// before loading.
		/// </summary>
		public List<Services.Models.StockModel> SelectedStock =>
			_stockList?
				.Where(x => x.IsSelected)
				.Select(x => x.Stock)
				.ToList()
				?? new List<Services.Models.StockModel>();

		public string Filter
		{
			// A null filter reads as empty, so StockFilter's equality check treats it as "show
			// all".
			get => _filter ?? string.Empty;
			set
			{
				_filter = value;
				NotifyOfPropertyChange(nameof(Filter));
				// Refresh re-runs StockFilter over every item. The count is announced afterwards
				// because it enumerates the refreshed view.
				StockCollectionView?.Refresh();
				NotifyOfPropertyChange(() => StockCountText);
			}
		}

		public string StockCountText {
			get {
				// Enumerating the view yields only the items that pass the filter. With 10 loaded,
				// 3 matching and 2 selected, this reads "Showing 3 of 10, 2 selected".
				var showing = StockCollectionView?.Cast<object>().Count() ?? 0;
				return $"Showing {showing} of {_stockList?.Count ?? 0}, {SelectedStock.Count} selected";
			}
		}

		public bool NoStockAvailable => _stockList != null && !_stockList.Any();

		/// <summary>
		/// Caliburn's guard for closing: the dialog can only be confirmed once at least one stock
		/// is selected.
		/// </summary>
		public bool CanClose => SelectedStock.Any();

		public bool CanCancel => true;

		public async Task LoadData()
		{
			var response = await StockService.GetListForRodeo(RodeoId, EventIds, true, true);

			// Don't display stock that is currently attached to a rodeo.
			_stockList = (response.Success && response.Result != null ? response.Result : new List<Services.Models.StockModel>())
				.Where(x => !x.AttachedToRodeo)
				.OrderBy(x => x.ContractorName)
				.ThenBy(x => x.Brand.SafeTrim())
				.Select(x => new MasterListStockItem(x))
				.ToList()
				;

			// Each item's change notification refreshes the count and the close guard. On an item,
			// only IsSelected raises such notifications.
			foreach (var stock in _stockList) {
				stock.PropertyChanged += (s, e) => {
					NotifyOfPropertyChange(() => StockCountText);
					NotifyOfPropertyChange(() => CanClose);
				};
			}

			// The default view is tied to this particular list instance, so every load creates a
			// fresh view along with its own filter.
			var cvs = CollectionViewSource.GetDefaultView(_stockList);

			cvs.Filter = new System.Predicate<object>(StockFilter);

			StockCollectionView = cvs;

			// These are raised after the view is assigned because they read both _stockList and
			// the view.
			NotifyOfPropertyChange(() => NoStockAvailable);
			NotifyOfPropertyChange(() => StockCountText);
			NotifyOfPropertyChange(() => CanClose);
		}

		public void ResetSearch()
		{
			Filter = string.Empty;
		}

		private bool StockFilter(object sender)
		{
			if (Filter == string.Empty) {
				return true;
			}

			// The cast holds because the view is built only from _stockList, which holds
			// MasterListStockItem objects.
			var stock = ((MasterListStockItem)sender).Stock;
			// Both sides are upper-cased, so the match is a case-insensitive substring test on
			// brand, name, contractor name or initials. For example, "ab" matches a brand of
			// "Abc".
			var lcfilter = Filter.ToUpper();

			return
				stock.Brand.SafeTrim().ToUpper().Contains(lcfilter) ||
				stock.Name.SafeTrim().ToUpper().Contains(lcfilter) ||
				stock.ContractorName.SafeTrim().ToUpper().Contains(lcfilter) ||
				stock.ContractorInitials.SafeTrim().ToUpper().Contains(lcfilter)
				;
		}
	}

	/// <summary>
	/// Pairs a stock model with a selection flag whose change notifications
	/// MasterListStockViewModel subscribes to.
	/// </summary>
	public class MasterListStockItem : PropertyChangedBase
	{
		private bool _isSelected;

		public MasterListStockItem(Services.Models.StockModel stock)
		{
			Stock = stock;
		}

		public Services.Models.StockModel Stock { get; }

		public bool IsSelected {
			get => _isSelected;
			set {
				_isSelected = value;
				NotifyOfPropertyChange(nameof(IsSelected));
			}
		}
	}

	/// <summary>
	/// Supplies context-menu captions, visibility and enablement for a contractor, depending on
	/// which list it was opened from.
	/// </summary>
	public class ContractorViewModel : PropertyChangedBase
	{
		private Services.Models.ContractorModel _contractor;
		private object _sourceViewModel;
		private StockContractorTypeIds sourceListType;

		public Services.Models.ContractorModel Contractor {
			get => _contractor;
			set {
				_contractor = value;
				NotifyOfPropertyChange(nameof(Contractor));
			}
		}

		public object SourceViewModel {
			get => _sourceViewModel;
			set {
				_sourceViewModel = value;
				NotifyOfPropertyChange(nameof(SourceViewModel));
			}
		}

		public StockContractorTypeIds SourceListType {
			get => sourceListType;
			set {
				sourceListType = value;
				NotifyOfPropertyChange(nameof(SourceListType));
			}
		}

		/// <summary>
		/// From the Primary or Sub list the verb is "Set to", otherwise "Add as". It is followed by
		/// the enum's description text.
		/// </summary>
		public string ContextAddPrimaryText => $"{(SourceListType == StockContractorTypeIds.Primary || SourceListType == StockContractorTypeIds.Sub ? "Set to" : "Add as")} {StockContractorTypeIds.Primary.GetDescription()}";
		public string ContextAddSubText => $"{(SourceListType == StockContractorTypeIds.Primary || SourceListType == StockContractorTypeIds.Sub ? "Set to" : "Add as")} {StockContractorTypeIds.Sub.GetDescription()}";
		public string ContextRemoveText => "Remove from Rodeo";
		public string ContextFullDeleteText => "Delete";

		/// <summary>
		/// An Unknown source list shows Delete in place of show-stock and remove-from-rodeo.
		/// </summary>
		public bool ContextShowStockVisible => SourceListType != StockContractorTypeIds.Unknown;
		public bool ContextRemoveVisible => SourceListType != StockContractorTypeIds.Unknown;
		public bool ContextFullDeleteVisible => SourceListType == StockContractorTypeIds.Unknown;

		/// <summary>
		/// Removal from the rodeo is allowed only for a saved contractor with a StockCount of 0.
		/// </summary>
		public bool CanContextRemove => SourceListType != StockContractorTypeIds.Unknown && Contractor != null && Contractor.ContractorId > 0 && Contractor.StockCount == 0;
		public bool CanContextFullDelete => SourceListType == StockContractorTypeIds.Unknown && Contractor != null && Contractor.ContractorId > 0;
		public bool CanContextShowStock => Contractor != null && Contractor.ContractorId > 0 && Contractor.StockCount > 0;
		/// <summary>
		/// Adding as Primary or Sub is disabled when the contractor already comes from that same
		/// list.
		/// </summary>
		public bool CanContextAddAsPrimary => Contractor != null && Contractor.ContractorId > 0 && SourceListType != StockContractorTypeIds.Primary;
		public bool CanContextAddAsSub => Contractor != null && Contractor.ContractorId > 0 && SourceListType != StockContractorTypeIds.Sub;
	}
}
