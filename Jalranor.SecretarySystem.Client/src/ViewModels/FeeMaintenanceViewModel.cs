/*
 * Runs a fee and payment screen for one contestant. SetContestantIds stores the id and starts
 * LoadDataAsync, which fetches the contestant's fees, rebuilds the payment method list, refilters
 * the financial items, loads the contestant view and back number, and sums earlier cash back;
 * ResetValues runs once that load ends. The payment type, amount text, date and cash back inputs
 * decide CanSavePayment. SavePayment builds a Payment, stores it through the fee service, offers a
 * receipt, then reloads and resets. Add fees, mount money and void each open a dialog, call the
 * service on OK and reload. PaymentTypeChanged marks unsaved work and steers ShortcutDone,
 * CanClose and CanCancel.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;
using Microsoft.Reporting.WinForms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class FeeMaintenanceViewModel : ValidatingScreen<FeeMaintenanceViewModel>, IDialogViewModel
	{


		private decimal? _amount;
		/// <summary>
		/// Holds cash back that is typed in, worked out by SetCashBack as overpayment, or summed
		/// from earlier items by SumAllCashBack.
		/// </summary>
		private decimal? _cashBack;
		/// <summary>
		/// Sent as Payment.CashOnly, with null stored as 0.
		/// </summary>
		private decimal? _cashOnly;
		private string _comments;

		private bool _isVoidEnabled;
		private ContestantViewModel _contestant;
		private int _contestantId;
		private ContestantFeeModel _data;
		private DateTime _date;
		private ListCollectionView _feeCollection;
		private bool _showAdvancedView;
		private bool _showCheckNumber;
		/// <summary>
		/// Filled by SetContestant from the fee service, using the contestant's rodeo and member
		/// ids.
		/// </summary>
		private string _backNumber;



		private FinancialItemModel _selectedItem;
		private bool _includeComments;
		/// <summary>
		/// Sent with a payment only while ShowCheckNumber is true; otherwise the payment carries
		/// null.
		/// </summary>
		private int? _checkNumber;
		private decimal? _amountToPay;

		/// <summary>
		/// Raw text the user typed; the AmountToPayText setter parses it into AmountToPay.
		/// </summary>
		private string _amountToPayText;
		private PaymentMethodTypeModel _selectedPaymentType;

		private bool _displayCashOnly;
		private bool _displayAmount;

		/// <summary>
		/// When true, Print asks the user to choose a printer before printing.
		/// </summary>
		bool showPrintDialog = true;

		/// <summary>
		/// Setting ShowAdvancedView and IncludeComments here calls Filter, which only clears
		/// FeeCollection because Data is still null. Today's date passes the MaxDate check in the
		/// Date setter.
		/// </summary>
		public FeeMaintenanceViewModel(IFeeMaintenanceService feeMaintenanceService, IApplicationSettingService applicationSettingService, IWindowManager windowManager)
		{
			FeeMaintenanceService = feeMaintenanceService;
			ApplicationSettingService = applicationSettingService;
			WindowManager = windowManager;
			Date = DateTime.Today;
			PaymentMethodTypes = new ObservableCollection<PaymentMethodTypeModel>();
			Title = "Fee Maintenance";
			WarnOnNavigation = true;
			ShowAdvancedView = true;
			PaymentTypeChanged = false;
			IncludeComments = true;
		}

		/// <summary>
		/// Read fresh on each call, so the limit moves forward with the clock.
		/// </summary>
		public DateTime MaxDate { get { return DateTime.Today; } }

		public FinancialItemModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				// Only payments can be voided, so a null selection or any other item type disables
				// voiding.
				IsVoidEnabled = _selectedItem != null && _selectedItem.FinancialItemType == FinancialItemType.Payment;
				NotifyOfPropertyChange(() => IsVoidEnabled);
				NotifyOfPropertyChange("SelectedItem");
			}
		}

		public int ContestantId
		{
			get
			{
				return _contestantId;
			}
			set
			{
				_contestantId = value;
				NotifyOfPropertyChange("ContestantId");
			}
		}

		public string BackNumber
		{
			get
			{
				return _backNumber;
			}
			set
			{
				_backNumber = value;
				NotifyOfPropertyChange("BackNumber");
			}
		}

		/// <summary>
		/// Changing this rebuilds FeeCollection through Filter, so the view and its filter always
		/// match the current flag.
		/// </summary>
		public bool ShowAdvancedView
		{
			get { return _showAdvancedView; }
			set
			{
				_showAdvancedView = value;
				NotifyOfPropertyChange("ShowAdvancedView");
				Filter();
			}
		}
		/// <summary>
		/// This also rebuilds FeeCollection; PrintReceipt passes it to the report's DisplayComment
		/// parameter.
		/// </summary>
		public bool IncludeComments
		{
			get { return _includeComments; }
			set
			{
				_includeComments = value;
				NotifyOfPropertyChange("IncludeComments");
				Filter();
			}
		}

		public int? CheckNumber
		{
			get
			{
				return _checkNumber;
			}
			set
			{
				_checkNumber = value;
				NotifyOfPropertyChange("CheckNumber");
			}
		}
		public bool ShowCheckNumber
		{
			get
			{
				return _showCheckNumber;
			}
			set
			{
				_showCheckNumber = value;
				NotifyOfPropertyChange("ShowCheckNumber");
			}
		}

		public bool ShowCheckWarning
		{
			get
			{
				return _showCheckNumber;
			}
			set
			{
				_showCheckNumber = value;
				NotifyOfPropertyChange("ShowCheckWarning");
			}
		}
		public ContestantViewModel Contestant
		{
			get { return _contestant; }
			set
			{
				_contestant = value;
				NotifyOfPropertyChange("Contestant");
			}
		}
		public ContestantFeeModel Data
		{
			get { return _data; }
			set
			{
				_data = value;
				NotifyOfPropertyChange("Data");
			}
		}

		public ObservableCollection<PaymentMethodTypeModel> PaymentMethodTypes { get; }

		public ListCollectionView FeeCollection
		{
			get { return _feeCollection; }
			set
			{
				_feeCollection = value;
				NotifyOfPropertyChange("FeeCollection");
			}
		}

		public bool IsVoidEnabled
		{
			get
			{
				return _isVoidEnabled;
			}
			set
			{
				_isVoidEnabled = value;
				NotifyOfPropertyChange("IsVoidEnabled");
			}
		}

		/// <summary>
		/// A future date is dropped and the old value kept, but the change is still raised so a
		/// bound picker returns to the kept date.
		/// </summary>
		public DateTime Date
		{
			get { return _date; }
			set
			{
				if (value <= MaxDate)
				{
					_date = value;
				}

				NotifyOfPropertyChange("Date");
				NotifyOfPropertyChange(() => CanSavePayment);
			}
		}

		/// <summary>
		/// Set when a different, non-null payment type is chosen and cleared only by ResetValues;
		/// it marks unsaved work for ShortcutDone, CanClose and CanCancel.
		/// </summary>
		private bool PaymentTypeChanged { get; set; }
		public decimal? Amount
		{
			get { return _amount; }
			set
			{
				_amount = value;
				NotifyOfPropertyChange("Amount");
				NotifyOfPropertyChange(() => CanSavePayment);
			}
		}

		public decimal? AmountToPay
		{
			get { return _amountToPay; }
			set
			{
				_amountToPay = value;
				NotifyOfPropertyChange("AmountToPay");
				NotifyOfPropertyChange(() => CanSavePayment);
			}
		}
		/// <summary>
		/// Null or empty text clears AmountToPay. Text that fails to parse leaves the last amount
		/// unchanged: "12.5" gives 12.5, but a later "12.5x" keeps 12.5. Decimal.TryParse uses the
		/// current culture.
		/// </summary>
		public string AmountToPayText
		{
			get { return _amountToPayText; }
			set
			{
				_amountToPayText = value;
				NotifyOfPropertyChange("AmountToPayText");
				if (String.IsNullOrEmpty(_amountToPayText))
				{
					AmountToPay = null;
				}
				else
				{
					decimal result;
					if (Decimal.TryParse(_amountToPayText, out result))
					{
						AmountToPay = result;
					}
				}
			}
		}

		public bool EditMode { get; set; }


		private IFeeMaintenanceService FeeMaintenanceService { get; }
		#region Services
		private IApplicationSettingService ApplicationSettingService { get; }
		#endregion


		private IWindowManager WindowManager { get; set; }
		public PaymentMethodTypeModel SelectedPaymentType
		{
			get { return _selectedPaymentType; }
			set
			{
				// The flag is raised only by a real change to a non-null type; choosing null or
				// the same type leaves it as it was.
				if (_selectedPaymentType != value)
				{
					if (value != null)
					{
						PaymentTypeChanged = true;
					}
				}
				_selectedPaymentType = value;

				// The display fields are recomputed only when a type is picked. SetShowCheckNumber
				// always runs, so clearing the type hides the check number.
				if (value != null)
				{
					CashOnlyDisplay();
				}
				SetShowCheckNumber();
				NotifyOfPropertyChange("SelectedPaymentType");
			}
		}

		public bool DisplayCashOnly
		{
			get { return _displayCashOnly; }
			set
			{
				_displayCashOnly = value;
				NotifyOfPropertyChange("DisplayCashOnly");
				NotifyOfPropertyChange(() => AntiDisplayCashOnly);
			}
		}

		/// <summary>
		/// Inverse of DisplayCashOnly for view bindings; its change is raised by the
		/// DisplayCashOnly setter.
		/// </summary>
		public bool AntiDisplayCashOnly { get { return !DisplayCashOnly; } }

		public bool DisplayAmount
		{
			get { return _displayAmount; }
			set
			{
				_displayAmount = value;
				NotifyOfPropertyChange("DisplayAmount");
			}
		}
		public decimal? CashBack
		{
			get { return _cashBack; }
			set
			{
				_cashBack = value;
				NotifyOfPropertyChange("CashBack");
				NotifyOfPropertyChange(() => CanSavePayment);
			}
		}

		[Required(ErrorMessage = "Comments... required")]
		public string Comments
		{
			get { return _comments; }
			set
			{
				_comments = value;
				NotifyOfPropertyChange("Comments");
			}
		}

		/// <summary>
		/// Needs both a payment type and loaded data, and a date no later than today. Any positive
		/// amount or cash back then allows saving; otherwise a positive balance does, since
		/// SavePayment then pays the balance. Example: AmountToPay null, CashBack null, Balance 40
		/// gives true; Balance 0 gives false. Comparisons against a null value are false.
		/// </summary>
		public bool CanSavePayment
		{
			get
			{
				if (SelectedPaymentType != null && Data != null)
				{

					if (Date > DateTime.Today)
					{
						return false;
					}

					if (AmountToPay > 0 || CashBack > 0)
					{
						return true;
					}
					else
					{
						if (Data.Balance > 0)
						{
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					return false;
				}
			}
		}


		public decimal? CashOnly
		{
			get { return _cashOnly; }
			set
			{
				_cashOnly = value;
				NotifyOfPropertyChange("CashOnly");
			}
		}


		private int SelectedPaymentId { get { return -1; } }

		/// <summary>
		/// Clears Contestant first so bindings drop the old contestant. The new view model gets the
		/// contestant and events from Data, and is assigned only after the back number lookup
		/// completes.
		/// </summary>
		private async Task SetContestant()
		{
			Contestant = null;
			if (Data == null)
			{
				return;
			}
			var vm = IoC.Get<ContestantViewModel>();
			vm.Contestant = Data.Contestant;
			vm.Events = Data.Events;
			BackNumber = await FeeMaintenanceService.GetBackNumber(vm.Contestant.RodeoId, vm.Contestant.MemberId);
			Contestant = vm;
		}

		public async Task PrintReceipt(int paymentId)
		{
			// We want to print the last receipt issued.
			if (paymentId <= 0)
			{
				var count = FeeMaintenanceService.GetLastPayment(RodeoId, Contestant.Contestant.MemberId);
				if (count != null)
				{
					paymentId = count.PaymentId;
				}
			}
			if (paymentId <= 0)
			{
				ShowMessage("There are no payments for this contestant.");
				return;
			}

			var viewModel = IoC.Get<ReportViewModel>();
			viewModel.ReportName = "PaymentReceipt.rdlc";
			// Report parameters are found by name; First throws if the report has no parameter
			// with that name.
			viewModel.Report.Parameters.First(x => "@PaymentId" == x.Name).DefaultValue = paymentId.ToString();
			viewModel.Report.Parameters.First(x => "@DisplayComment" == x.Name).Value = IncludeComments;
			await viewModel.LoadReport();
			// Print Receipt
			Print(viewModel.ReportViewer.LocalReport);
		}

		/// <summary>
		/// Copies the report's default paper size, orientation and margins into the printer page
		/// settings.
		/// </summary>
		private void Print(LocalReport report)
		{
			var pageSettings = new PageSettings
			{
				PaperSize = report.GetDefaultPageSettings().PaperSize,
				Landscape = report.GetDefaultPageSettings().IsLandscape,
				Margins = report.GetDefaultPageSettings().Margins
			};

			Print(report, pageSettings);
		}

		private void Print(LocalReport report, PageSettings pageSettings)
		{
			// Asks the renderer for EMF pages at letter size with narrow side margins.
			string deviceInfo =
			@"<DeviceInfo>
            <OutputFormat>EMF</OutputFormat>
            <PageWidth>8.5in</PageWidth>
            <PageHeight>11in</PageHeight>
            <MarginTop>0.0in</MarginTop>
            <MarginLeft>0.05in</MarginLeft>
            <MarginRight>0.05in</MarginRight>
            <MarginBottom>0.0in</MarginBottom>
        </DeviceInfo>";
			Warning[] warnings;
			List<Stream> streams = new List<Stream>();
			int currentPageIndex = 0;
			// The renderer calls the callback once for each stream it needs, so every page gets
			// its own MemoryStream, kept in page order. No streams means no pages, and this
			// throws.
			report.Render("Image", deviceInfo, (name, ext, encoding, mimeType, willSeek) =>
			 {
				 var imageStream = new MemoryStream();
				 streams.Add(imageStream);
				 return imageStream;
			 }, out warnings);
			if (streams.Count == 0)
			{
				throw new InvalidOperationException("No pages to print.");
			}
			// Rewinds each stream so the Metafile created in PrintPage reads from the start.
			foreach (Stream stream in streams)
			{
				stream.Position = 0;
			}
			using (var doc = new PrintDocument())
			{
				doc.DefaultPageSettings = pageSettings;
				if (showPrintDialog)
				{
					using (var printDialog = new PrintDialog())
					{
						printDialog.AllowSomePages = true;
						printDialog.AllowSelection = true;
						printDialog.PrinterSettings = doc.PrinterSettings;
						printDialog.UseEXDialog = true;

						// Cancelling the dialog returns without printing.
						if (printDialog.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						doc.PrinterSettings = printDialog.PrinterSettings;
					}
				}
				else
				{
					doc.DefaultPageSettings = pageSettings;
				}
				// Draws one page per call using the shared currentPageIndex. With three streams,
				// pages 0, 1 and 2 are drawn, and the third call sets HasMorePages to false, which
				// ends the job.
				doc.PrintPage += (snd, ev) =>
				{
					using (Metafile image = new Metafile(streams[currentPageIndex]))
					{
						// Shifts the rectangle left and up by the hard margins so the image lines
						// up with the paper edge rather than the printable area.
						Rectangle bounds =
							new Rectangle(ev.PageBounds.Left - (int)ev.PageSettings.HardMarginX,
						ev.PageBounds.Top - (int)ev.PageSettings.HardMarginY,
						ev.PageBounds.Width, ev.PageBounds.Height);

						ev.Graphics.FillRectangle(Brushes.White, bounds);
						ev.Graphics.DrawImage(image, bounds);

					}
					currentPageIndex++;
					ev.HasMorePages = currentPageIndex < streams.Count;
				};
				// Frees the page streams once the job has finished.
				doc.EndPrint += (snd, ev) =>
				{
					foreach (Stream stream in streams)
					{
						stream.Dispose();
					}
					streams.Clear();
				};
				doc.Print();
			}
		}

		/// <summary>
		/// A null or false dialog result does nothing. On OK, mount money of the configured amount
		/// is added for the event chosen in the dialog, then the data is reloaded.
		/// </summary>
		public async Task MountMoney()
		{
			var viewModel = IoC.Get<MountMoneyViewModel>();
			viewModel.RodeoId = RodeoId;
			viewModel.ContestantId = ContestantId;

			var dialog = IoC.Get<DialogViewModel>();
			dialog.Content = viewModel;
			dialog.Title = viewModel.Title;

			var dialogResult = WindowManager.ShowDialog(dialog);
			if (dialogResult != null)
			{
				if (dialogResult == true)
				{
					var mountMoney = new MountMoneyModel
					{
						Amount = Settings.Default.MountMoneyAmount,
						ContestantId = ContestantId,
						RodeoId = RodeoId,
						EventId = viewModel.SelectedEvent.EventId
					};
					await FeeMaintenanceService.AddMountMoney(mountMoney);
					await LoadDataAsync();
				}
			}

		}



		public async Task SavePayment()
		{
			if (CanSavePayment)
			{
				// Runs first so an overpayment shows up in CashBack before the payment is built.
				SetCashBack();
				// With no amount typed, or with CashOnly, the balance is recorded (0 when Data is
				// null), and CashOnly always records 0 cash back. Example: balance 30, cash, 50
				// typed: SetCashBack gives 20, so Amount is 50 and CashBack is 20. CreatedTime
				// uses the current time when Date is today, otherwise the stored Date.
				var payment = new Payment
				{
					Amount = AmountToPay != null && SelectedPaymentType.Value != PaymentMethodType.CashOnly
						? AmountToPay.Value
						: Data?.Balance ?? 0,
					CashBack = SelectedPaymentType.Value == PaymentMethodType.CashOnly
						? 0
						: (CashBack != null ? CashBack.Value : (decimal)0),
					CashOnly = CashOnly ?? 0,
					MemberId = ContestantId,
					CreatedTime = Date.Date == DateTime.Today ? DateTime.Now : Date,
					Comment = Comments,
					PaymentType = PaymentType.Payment,
					PaymentMethod = SelectedPaymentType.Value,
					RodeoId = RodeoId,
					CheckNumber = ShowCheckNumber ? CheckNumber : null,
					LastModifiedTime = DateTime.Now
				};


				// The returned value is passed to PrintReceipt as the payment id.
				var result = await FeeMaintenanceService.AddPayment(payment);
				// Cash-only payments skip the receipt prompt.
				if (payment.PaymentMethod != PaymentMethodType.CashOnly)
				{
					if (AskYesNoQuestion("Print Receipt", "Would you like to print a receipt?"))
					{
						await PrintReceipt(result);
					}
				}
				// Reloads before resetting, so ResetValues works out DisplayAmount from the new
				// balance.
				await LoadDataAsync();
				ResetValues();
				EventAggregator.Publish(new PopupDoneEvent(true));
				IsDirty = false;
				EventAggregator.Publish(new PopupDoneEvent(true));

			}
		}

		/// <summary>
		/// Clears every payment input and the unsaved-change flag. SetDisplayAmount runs last; it
		/// also clears AmountToPay and shows the amount field only when a balance remains.
		/// </summary>
		private void ResetValues()
		{

			CheckNumber = null;

			CashOnly = null;
			CashBack = AmountToPay = null;
			Date = DateTime.Today;
			Comments = null;
			PaymentTypeChanged = false;
			// Force the validation message to get cleared.
			AmountToPayText = null;
			CheckNumber = null;
			SetDisplayAmount();
		}

		/// <summary>
		/// A null item falls back to SelectedItem. Items that are not payments are logged and
		/// ignored. The void is sent only when the dialog returns true, and then the data is
		/// reloaded.
		/// </summary>
		public async Task Void(FinancialItemModel item)
		{
			var viewModel = IoC.Get<VoidPaymentViewModel>();
			if (item == null)
			{
				item = SelectedItem;
			}
			if (item.FinancialItemType != FinancialItemType.Payment)
			{
				LoggerService.Instance.Log(LogLevel.Warn,
					String.Format("Attempted to Void a Payment multiple times. Item: {0}", item.Item.ToString()),
					RodeoId);
				return;
			}
			viewModel.Contestant = Contestant;
			viewModel.Payment = item;

			var dialog = IoC.Get<DialogViewModel>();
			dialog.Content = viewModel;
			dialog.Title = viewModel.Title;
			var dialogResult = WindowManager.ShowDialog(dialog);
			if (dialogResult != true)
			{
				return;
			}

			// A blank void comment is replaced with default text so the stored void always has a
			// comment.
			if (viewModel.Comments == null || String.IsNullOrEmpty(viewModel.Comments))
			{
				viewModel.Comments = "VOIDED Payment";
			}

			await FeeMaintenanceService.VoidPayment(
					new VoidPaymentModel
					{
						PaymentId = ((Payment)item.Item).PaymentId,
						Comments = viewModel.Comments
					});
			await LoadDataAsync();
		}

		/// <summary>
		/// Ignored while EditMode is on (set by GotFocus), when the type is not in the list, or
		/// when it is disabled for this contestant.
		/// </summary>
		public void SetPaymentType(PaymentMethodType type)
		{

			var paymentType = PaymentMethodTypes.Where(x => x.Value == type).FirstOrDefault();
			if (paymentType != null && paymentType.IsEnabled == true && !EditMode)
			{
				SelectedPaymentType = paymentType;
			}
		}

		/// <summary>
		/// Rebuilds the list from scratch each load, so enabled states follow the current
		/// contestant; with no data the list stays empty.
		/// </summary>
		private void GetPaymentTypes()
		{
			PaymentMethodTypes.Clear();

			if (Data == null)
			{
				return;
			}

			// Every enum value except the ones skipped here goes to GetPaymentTypeEnabled, which
			// throws for any value its switch does not list.
			foreach (PaymentMethodType paymentType in Enum.GetValues(typeof(PaymentMethodType)))
			{
				// Don't get the blank choice or the auction only types.
				switch (paymentType)
				{
					case PaymentMethodType.None:
					case PaymentMethodType.Tickets:
					case PaymentMethodType.ConvertedFeeWithPrefill:
						continue;
					default:
						break;
				}

				var type = new PaymentMethodTypeModel
				{
					Value = paymentType,
					IsEnabled = GetPaymentTypeEnabled(paymentType, Data.Contestant),
					DisplayText = GetEnumDisplay(paymentType)
				};
				PaymentMethodTypes.Add(type);
				// When personal checks are disabled for this contestant, the check warning is set.
				if (paymentType == PaymentMethodType.PersonalCheck)
				{
					ShowCheckWarning = !type.IsEnabled;
				}
			}
		}

		/// <summary>
		/// The card prefix is cut to its first lowercase character, with null treated as empty;
		/// "N2" becomes "n". Only PersonalCheck fills the blocked list ("n", "p") and checks the
		/// FFA combo payment option. Every other listed type meets an empty list and false, so it
		/// is always enabled.
		/// </summary>
		private bool GetPaymentTypeEnabled(PaymentMethodType value, Member contestant)
		{
			var cardType = contestant.CardType.LegacyPrefix;
			bool ffaCombo = false;
			if (cardType == null)
			{
				cardType = "";
			}
			cardType = cardType.Trim().ToLower();
			if (cardType.Length > 1)
			{
				cardType = cardType.Substring(0, 1);
			}
			List<string> checkList = new List<string>();
			switch (value)
			{
				case PaymentMethodType.PersonalCheck:
					checkList.AddRange(new[] { "n", "p" });
					ffaCombo = contestant.PaymentOptionId == PaymentOptionIds.FfaCombo;
					goto case PaymentMethodType.CashOnly;

				case PaymentMethodType.CashOnly:
				case PaymentMethodType.Cash:
				case PaymentMethodType.Credit:
				case PaymentMethodType.PayPal:
				case PaymentMethodType.PrizeMoneyCheck:
				case PaymentMethodType.OtherPaymentMethod:
				case PaymentMethodType.PayAtJalranorOffice:
					return !checkList.Contains(cardType) && !ffaCombo;

				default:
					// Types not listed throw here, so GetPaymentTypes must skip them before
					// calling.
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// Builds a new view over a copy of Data.FinancialItems. The advanced view shows
		/// everything; otherwise tickets and sales of goods are hidden.
		/// </summary>
		private void Filter()
		{
			FeeCollection = null;
			if (Data == null)
			{
				return;
			}
			FeeCollection = new ListCollectionView(Data.FinancialItems.ToList())
			{
				Filter = i =>
				{
					if (ShowAdvancedView)
					{
						return true;
					}

					var item = i as FinancialItemModel;
					if (item != null)
					{
						if (item.FinancialItemType == FinancialItemType.Ticket || item.FinancialItemType == FinancialItemType.SaleOfGoods)
						{
							return false;
						}
					}
					return true;
				}
			};
		}

		/// <summary>
		/// While a field has focus, EditMode blocks SetPaymentType.
		/// </summary>
		public void GotFocus()
		{
			EditMode = true;
		}

		public void LostFocus()
		{
			EditMode = false;
		}
		/// <summary>
		/// Data is set to null first so bindings clear while the fetch runs. The steps after the
		/// fetch all read the new Data, and SumAllCashBack runs last so it can set CashBack from
		/// the loaded items.
		/// </summary>
		private async Task LoadDataAsync()
		{
			Data = null;
			Data = await FeeMaintenanceService.GetFeesForContestant(RodeoId, ContestantId, true);
			GetPaymentTypes();
			Filter();
			await SetContestant();
			IsDirty = false;
			SumAllCashBack();

		}

		/// <summary>
		/// Both paths clear AmountToPay; the amount field is shown only while a positive balance
		/// remains.
		/// </summary>
		private void SetDisplayAmount()
		{
			if (Data != null && Data.Balance > 0)
			{
				AmountToPay = null;
				DisplayAmount = true;
				return;
			}
			AmountToPay = null;
			DisplayAmount = false;
		}

		/// <summary>
		/// Adds the cash back of every item except converted fees. Example: 5, null and 10 on a
		/// converted fee give 5. A total of zero leaves CashBack unchanged.
		/// </summary>
		private void SumAllCashBack()
		{
			decimal total = 0;
			foreach (var item in Data.FinancialItems)
			{
				if (item.CashBack != null)
				{
					if (item.FinancialItemType != FinancialItemType.ConvertedFee)
					{
						total += (decimal)item.CashBack;
					}
				}
			}
			if (total > 0)
			{
				CashBack = total;
			}

		}

		/// <summary>
		/// The load is started without awaiting it. ResetValues runs in the continuation once the
		/// load ends, whether it succeeded or failed.
		/// </summary>
		public void SetContestantIds(int contestantId)
		{
			ContestantId = contestantId;
			LoadDataAsync().ContinueWith(callback =>
			{
				ResetValues();
			});

		}

		private void SetShowCheckNumber()
		{
			ShowCheckNumber = SelectedPaymentType != null &&
							  SelectedPaymentType.Value == PaymentMethodType.PersonalCheck;
		}


		/// <summary>
		/// Cash only shows the cash-only field and hides the amount. Other types go through
		/// SetDisplayAmount, which clears AmountToPay.
		/// </summary>
		private void CashOnlyDisplay()
		{
			if (SelectedPaymentType != null && SelectedPaymentType.Value == PaymentMethodType.CashOnly)
			{
				DisplayCashOnly = true;
				DisplayAmount = false;

				return;
			}
			DisplayCashOnly = false;
			SetDisplayAmount();
		}

		/// <summary>
		/// Only an amount above a positive balance becomes cash back. Balance 30 and amount 50 give
		/// 20; amount 20, a zero balance or a null amount give null.
		/// </summary>
		public void SetCashBack()
		{

			if (Data.Balance < AmountToPay && Data.Balance > 0)
			{
				CashBack = (decimal)AmountToPay - Data.Balance;
			}
			else
			{
				CashBack = null;
			}

		}



		/// <summary>
		/// A fee that already exists needs a second confirmation. The new fee takes its amount,
		/// event and fee code from the dialog's selection and the member id from Contestant, then
		/// the data is reloaded.
		/// </summary>
		public async Task AddFees()
		{
			var viewModel = IoC.Get<AddFeesViewModel>();
			viewModel.RodeoId = RodeoId;
			viewModel.ContestantId = ContestantId;
			viewModel.Contestant = Contestant;
			var dialog = IoC.Get<DialogViewModel>();
			dialog.Content = viewModel;
			dialog.Title = viewModel.Title;

			var dialogResult = WindowManager.ShowDialog(dialog);
			if (dialogResult != null)
			{
				if (dialogResult == true)
				{
					if (viewModel.PreExisting && AskYesNoQuestion("Fee already exists", "This contestant already has an existing fee of this type for this event. Do you still want to add it?") == false)
					{
						return;
					}
					var fee = new Jalranor.SecretarySystem.Data.Local.Entity.Fee
					{
						MemberId = Contestant.Contestant.MemberId,
						Amount = viewModel.SelectedFee.Amount,
						EventId = viewModel.SelectedFee.EventId,
						FeeCodeId = viewModel.SelectedFee.FeeCodeId,
						RodeoId = RodeoId

					};

					await FeeMaintenanceService.AddFee(fee);
					await LoadDataAsync();
				}
			}

		}

		/// <summary>
		/// Pending payment work goes to SavePayment, which checks CanSavePayment itself; otherwise
		/// the popup closes if CanCancel allows it.
		/// </summary>
		public async Task ShortcutDone()
		{
			if (PaymentTypeChanged)
			{
				await SavePayment();
			}
			else
			{
				if (CanCancel)
				{
					EventAggregator.Publish(new PopupCloseEvent(true));
				}
			}
		}

		public bool CanClose
		{
			get
			{
				if (PaymentTypeChanged)
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Reading this has side effects. With pending changes it asks the user: Yes resets and
		/// allows, No blocks. Without pending changes it resets and allows.
		/// </summary>
		public bool CanCancel
		{
			get
			{
				if (PaymentTypeChanged)
				{
					// check to make sure they don't want to keep going.
					var result = MessageBox.Show("Changes were made.  Are you sure you wish to exit?", "Confirm Exit", MessageBoxButtons.YesNo);
					if (result == DialogResult.Yes)
					{
						ResetValues();
						return true;
					}
					else
					{
						if (result == DialogResult.No)
						{
							return false;
						}
					}
				}
				ResetValues();
				return true;
			}
		}
	}
}
