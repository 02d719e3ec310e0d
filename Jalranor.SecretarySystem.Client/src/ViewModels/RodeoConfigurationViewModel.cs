/*
 * Edits the active rodeo's configuration: its circuit, rodeo type, performance preference, tag
 * number, world standings and what-if money flags, plus the application-wide scoreboard export
 * path and media email address and the user's real-time scoring setting. LoadData must run first;
 * it fills the circuit and rodeo type lists and copies stored values into the bound properties,
 * each of which raises a change notification for the view. UpdateConfiguration writes those
 * properties back to the rodeo and settings, publishes a change event and goes home. Cancel and
 * the two navigation buttons leave without writing the edited values back.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class RodeoConfigurationViewModel : ViewModelBase
	{
		private bool _showAdvancedView;
		private Circuit _selectedCircuit;
		private RodeoType _rodeoTypeSelection;

		private string _scoreboardExportPath;
		private string _mediaToEmailAddress;


		private bool _useRealTimeScoring;

		private bool _useWorldStandings;

		private bool _useTagNumber;
		private bool _calcWhatIfMoney;

		public RodeoConfigurationViewModel(IRodeoService rodeoService, IUserSettingService userSettingService, ICircuitService circuitService, IApplicationSettingService applicationSettingService, IWindowManager windowManager)
		{
			RodeoService = rodeoService;
			UserSettingService = userSettingService;
			CircuitService = circuitService;
			ApplicationSettingService = applicationSettingService;
			WindowManager = windowManager;

			Title = "Rodeo Configuration";

			Circuits = new BindableCollection<Circuit>();
			RodeoTypes = new BindableCollection<RodeoType>();
		}

		/// <summary>
		/// Backed by _showAdvancedView; the value is copied to ActiveRodeo.PerformancePreference on
		/// save.
		/// </summary>
		public bool PerformancePreference
		{
			get => _showAdvancedView;
			set
			{
				_showAdvancedView = value;
				NotifyOfPropertyChange(() => PerformancePreference);
			}
		}

		public Circuit SelectedCircuit
		{
			get => _selectedCircuit;
			set
			{
				_selectedCircuit = value;
				NotifyOfPropertyChange(() => SelectedCircuit);
			}
		}

		public RodeoType RodeoTypeSelection
		{
			get => _rodeoTypeSelection;
			set
			{
				_rodeoTypeSelection = value;
				NotifyOfPropertyChange(() => RodeoTypeSelection);
			}
		}

		private IApplicationSettingService ApplicationSettingService { get; }

		public IUserSettingService UserSettingService { get; set; }

		private IRodeoService RodeoService { get; }

		private IWindowManager WindowManager { get; }

		private ICircuitService CircuitService { get; }

		public BindableCollection<Circuit> Circuits { get; set; }

		public BindableCollection<RodeoType> RodeoTypes { get; set; }

		public string ScoreboardExportPath
		{
			get => _scoreboardExportPath;
			set
			{
				_scoreboardExportPath = value;
				NotifyOfPropertyChange(() => ScoreboardExportPath);
			}
		}

		public string MediaToEmailAddress
		{
			get => _mediaToEmailAddress;
			set
			{
				_mediaToEmailAddress = value;
				NotifyOfPropertyChange(() => MediaToEmailAddress);
			}
		}

		public bool UseRealTimeScoring
		{
			get => _useRealTimeScoring;
			set
			{
				_useRealTimeScoring = value;
				NotifyOfPropertyChange(() => UseRealTimeScoring);
			}
		}

		public bool UseWorldStandings
		{
			get => _useWorldStandings;
			set
			{
				_useWorldStandings = value;
				NotifyOfPropertyChange(() => UseWorldStandings);
			}
		}

		public bool UseTagNumber
		{
			get => _useTagNumber;
			set
			{
				_useTagNumber = value;
				NotifyOfPropertyChange(() => UseTagNumber);
			}
		}

		public bool CalcWhatIfMoney
		{
			get => _calcWhatIfMoney;
			set
			{
				_calcWhatIfMoney = value;
				NotifyOfPropertyChange(() => CalcWhatIfMoney);
			}
		}

		/// <summary>
		/// Computed on each read from ApplicationState.SecretaryOfRecord; nothing here raises a
		/// change notification for it.
		/// </summary>
		public bool ShowRealTimeScoring => ApplicationState.SecretaryOfRecord;

		public async Task LoadData()
		{
			// With no active rodeo nothing loads, so the lists stay empty and every property keeps
			// its default.
			if (ActiveRodeo == null)
				return;

			var circuits = await CircuitService.GetAll();
			if (circuits != null)
			{
				Circuits.Clear();
				Circuits.AddRange(circuits);
				// Stays null when no circuit matches the rodeo's CircuitId, for example when that
				// id is null.
				SelectedCircuit = circuits.FirstOrDefault(m => m.CircuitId == ActiveRodeo.CircuitId);
			}

			// Fetched synchronously, unlike the awaited circuit lookup above.
			var rodeoTypes = RodeoService.GetAllRodeoTypes();
			if (rodeoTypes != null)
			{
				RodeoTypes.Clear();
				RodeoTypes.AddRange(rodeoTypes);
			}

			// The performance preference is only loaded when the ShowAdvanced user setting holds
			// a non-empty value; otherwise it keeps its previous or default value.
			var userSetting = await UserSettingService.GetUserSetting(UserSettingType.ShowAdvanced, "");
			if (userSetting.Success && !string.IsNullOrEmpty(userSetting.Result))
			{
				PerformancePreference = ActiveRodeo.PerformancePreference;

				LoggerService.Instance.Info(LogTaskType.RodeoConfig, "Load Rodeo Configuration", ActiveRodeoID.Value, null);
			}

			if (RodeoTypes != null && RodeoTypes.Any() && ActiveRodeo != null)
			{
				// A rodeo with no rodeo type stored matches nothing and takes the fallback below.
				RodeoTypeSelection = RodeoTypes.FirstOrDefault(t => t.RodeoTypeId == ActiveRodeo.RodeoTypeId);
			}

			// Guarantees a non-null selection for the Pendleton Western check below and for
			// UpdateConfiguration, which reads RodeoTypeId without a null check. The fallback is a
			// new object holding only the Standard id, not an item from RodeoTypes.
			if (RodeoTypeSelection == null)
			{
				RodeoTypeSelection = new RodeoType
				{
					RodeoTypeId = RodeoTypeIds.Standard
				};
			}

			// Result blocks until the setting is read. A stored value equal to the setting's own
			// enum name, such as "ScoreboardExportPath", is treated as no value and shown as an
			// empty string.
			ScoreboardExportPath = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.ScoreboardExportPath).Result;
			if (ScoreboardExportPath.Equals(ApplicationSettingType.ScoreboardExportPath.ToString()))
			{
				ScoreboardExportPath = string.Empty;
			}

			MediaToEmailAddress = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.MediaToEmailAddress).Result;
			if (MediaToEmailAddress.Equals(ApplicationSettingType.MediaToEmailAddress.ToString()))
			{
				MediaToEmailAddress = string.Empty;
			}

			userSetting = await UserSettingService.GetUserSetting(UserSettingType.UseRealTimeScoring, "");
			// Real-time scoring is on only when the lookup succeeds and its text parses as true; a
			// failed lookup gives false.
			UseRealTimeScoring = userSetting.Success && StringUtil.DoBoolParseFromString(userSetting.Result);

			UseWorldStandings = ActiveRodeo.UseWorldStandings;
			CalcWhatIfMoney = ActiveRodeo.CalcWhatIfMoney;

			// Pendleton Western rodeos always get world standings turned on, and the rodeo is
			// saved at once, so merely opening this screen can persist that change even if the
			// user then cancels.
			if (RodeoTypeSelection.RodeoTypeId == RodeoTypeIds.PendletonWestern && !UseWorldStandings)
			{
				UseWorldStandings = true;
				ActiveRodeo.UseWorldStandings = true;

				await RodeoService.UpdateRodeo(ActiveRodeo);
			}

			UseTagNumber = ActiveRodeo.UseTagNumber;
		}

		public async Task UpdateConfiguration()
		{
			ActiveRodeo.PerformancePreference = PerformancePreference;
			// A null selected circuit clears the rodeo's CircuitId.
			ActiveRodeo.CircuitId = SelectedCircuit?.CircuitId;
			// Depends on LoadData having set RodeoTypeSelection.
			ActiveRodeo.RodeoTypeId = RodeoTypeSelection.RodeoTypeId;
			ActiveRodeo.UseTagNumber = UseTagNumber;
			ActiveRodeo.UseWorldStandings = UseWorldStandings;
			ActiveRodeo.CalcWhatIfMoney = CalcWhatIfMoney;

			// The application settings are saved before the rodeo update, so they are kept even if
			// that update fails.
			await ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.ScoreboardExportPath, ScoreboardExportPath);
			await ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.MediaToEmailAddress, MediaToEmailAddress);

			UserSettingService.SaveUserSetting(UserSettingType.UseRealTimeScoring, UseRealTimeScoring.ToString());

			// The response is only logged; the change event is published and navigation home
			// happens whether or not the update succeeded.
			var response = await RodeoService.UpdateRodeo(ActiveRodeo);

			EventAggregator.PublishOnUIThread(new RodeoConfigurationChangedEvent());

			// Example: a failed update with message "timeout" logs "Rodeo Config Update Error:
			// timeout", along with the rodeo itself.
			var result = response.Success ? "Rodeo Config Update Success" : $"Rodeo Config Update Error: {response.Message}";
			LoggerService.Instance.Info(LogTaskType.RodeoConfig, result, ActiveRodeoID.Value, ActiveRodeo);


			GoHome();
		}

		public void Cancel()
		{
			GoHome();
		}

		public void PerfButton()
		{
			ChangeView<PerformanceListViewModel>();
		}

		public void EventConfigButton()
		{
			ChangeView<EventConfigurationViewModel>();
		}
	}
}
