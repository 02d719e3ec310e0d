/*
 * Holds a stock record for a view that lists its current assignments. SetStock replaces the model,
 * and the Stock setter raises change notifications for the header text and for the four flags that
 * tell the view which assignment lists have entries.
 */
using Caliburn.Micro;

using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class StockAssignmentsViewModel : ViewModelBase
	{

		private IStockService StockService { get; }
		private IContractorService ContractorService { get; }
		private IWindowManager WindowManager { get; set; }

		#region Properties

		private StockModel _stock;
		public StockModel Stock
		{
			get { return _stock; }
			set
			{
				_stock = value;
				NotifyOfPropertyChange("Stock");
				NotifyOfPropertyChange(() => StockNameAssignments);
				NotifyOfPropertyChange(() => EventEntriesFound);
				NotifyOfPropertyChange(() => RerideEntriesFound);
				NotifyOfPropertyChange(() => RerideHistoriesFound);
				NotifyOfPropertyChange(() => ExhibitEntriesFound);
			}
		}

		public string StockNameAssignments
		{
			// Falls back to a generic heading when no stock is set. Otherwise it shows contractor,
			// brand and name, with '<no name specified>' when the name is blank, e.g. 'C: B   <no
			// name specified>'.
			get { return Stock == null ? "Current Stock Assignments" : string.Format("{0}: {1}   {2}", Stock.ContractorName.SafeTrim(), Stock.Brand.SafeTrim(), !string.IsNullOrWhiteSpace(Stock.Name) ? Stock.Name.SafeTrim() : "<no name specified>"); }
		}

		public bool EventEntriesFound
		{
			// Each of these flags is true only when the stock has at least one item in that list;
			// a null stock or a null list counts as empty.
			get { return Stock != null && Stock.EventEntries != null && Stock.EventEntries.Count > 0; }
		}
		public bool RerideEntriesFound
		{
			get { return Stock != null && Stock.RerideEntries != null && Stock.RerideEntries.Count > 0; }
		}
		public bool RerideHistoriesFound
		{
			get { return Stock != null && Stock.RerideHistories != null && Stock.RerideHistories.Count > 0; }
		}
		public bool ExhibitEntriesFound
		{
			get { return Stock != null && Stock.ExhibitEntries != null && Stock.ExhibitEntries.Count > 0; }
		}

		#endregion

		public StockAssignmentsViewModel(IStockService stockService, IContractorService contractorService, IWindowManager windowManager)
		{
			StockService = stockService;
			ContractorService = contractorService;
			WindowManager = windowManager;

			Title = "Stock Assignments";
		}

		/// <summary>
		/// Goes through the Stock property so every dependent notification is raised; assigning
		/// _stock directly would leave the view showing the old values.
		/// </summary>
		public void SetStock(StockModel stock)
		{
			Stock = stock;
		}

		#region Actions
		public void Done()
		{ }
		#endregion
	}
}
