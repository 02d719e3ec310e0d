/*
 * Shows the stock that one contractor has for one rodeo. The constructor stores the two ids and
 * the services. LoadData first looks up the contractor's name and then fetches the stock list,
 * both through the services. When a row is selected, the show-assignments action is enabled. That
 * action resolves a StockAssignmentsViewModel and a DialogViewModel from IoC and shows them as a
 * dialog through the window manager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class ContractorStockViewModel : ViewModelBase
	{
		private int _rodeoId;
		private int _contractorId;
		private string _contractorName;
		private ICollection<StockModel> _stockList;
		private StockModel _selectedItem;

		private IStockService StockService { get; }
		private IContractorService ContractorService { get; }
		private IWindowManager WindowManager { get; set; }

		public ContractorStockViewModel(
			int rodeoId,
			int contractorId,
			IStockService stockService,
			IContractorService contractorService,
			IWindowManager windowManager
		)
		{
			RodeoId = rodeoId;
			ContractorId = contractorId;
			StockService = stockService;
			ContractorService = contractorService;
			WindowManager = windowManager;

			Title = "Contractor Stock";
		}

		public StockModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				_selectedItem = value;
				NotifyOfPropertyChange(nameof(SelectedItem));
				// Caliburn.Micro ties a Can-prefixed property to the action of the same name, so
				// raising this here re-evaluates whether ShowAssignments is enabled.
				NotifyOfPropertyChange(() => CanShowAssignments);
			}
		}

		/// <summary>
		/// With no selection the lifted comparison is null &gt; 0, which is false. A stock whose
		/// ContractorId is 0 is also disabled.
		/// </summary>
		public bool CanShowAssignments => SelectedItem?.ContractorId > 0;

		public ICollection<StockModel> StockList
		{
			get => _stockList;
			set
			{
				_stockList = value;
				NotifyOfPropertyChange(nameof(StockList));
				// The count text is only re-announced when the whole list is replaced, not when
				// items are added to the existing collection.
				NotifyOfPropertyChange(() => StockCountText);
			}
		}

		public int RodeoId
		{
			get => _rodeoId;
			set
			{
				_rodeoId = value;
				NotifyOfPropertyChange(nameof(RodeoId));
			}
		}

		public int ContractorId
		{
			get => _contractorId;
			set
			{
				_contractorId = value;
				NotifyOfPropertyChange(nameof(ContractorId));
			}
		}

		public string ContractorName
		{
			get => _contractorName;
			set
			{
				_contractorName = value;
				NotifyOfPropertyChange(nameof(ContractorName));
			}
		}

		/// <summary>
		/// A null list, for example after a failed load, reads "Entries: 0".
		/// </summary>
		public string StockCountText => $"Entries: {StockList?.Count ?? 0}";

		public async Task LoadData()
		{
			var contractor = await ContractorService.GetById(ContractorId);

			// For an unknown id such as 7 the name becomes "Contractor 7 not found", so the header
			// still shows which contractor was asked for.
			ContractorName = contractor != null ? contractor.Name.SafeTrim() : $"Contractor {ContractorId} not found";

			var response = await StockService.GetListForContractor(
				ContractorId,
				RodeoId
			);

			if (response.Success) {
				StockList = response.Result;
			} else {
				// On failure the list is cleared rather than left stale, and the count falls back
				// to 0.
				StockList = null;
			}
		}

		public void ShowAssignments(object source)
		{
			// The source argument is ignored. The dialog always uses the current selection.
			ContextMenuShowAssignments(SelectedItem);
		}

		public void ContextMenuShowAssignments(object source)
		{
			var viewModel = IoC.Get<StockAssignmentsViewModel>();
			// If source is not a StockModel, the `as` cast leaves Stock null.
			viewModel.Stock = source as StockModel;
			viewModel.Title = "Current Stock Assignments";

			var dialog = IoC.Get<DialogViewModel>();
			dialog.Content = viewModel;
			dialog.Title = viewModel.Title;
			dialog.MinWidth = 500;
			dialog.MinHeight = 500;
			dialog.DialogButtonType = DialogButtonType.Ok;

			WindowManager.ShowDialog(dialog);
		}
	}
}
