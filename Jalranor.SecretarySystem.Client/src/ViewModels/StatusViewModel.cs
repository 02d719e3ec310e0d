/*
 * Drives the status bar. It shows the active rodeo's last archive and upload times, network
 * availability, the real-time scoring setting, info and alert text, and whether new turnouts and
 * trades are waiting on the server. Construction subscribes to system network-change events and to
 * the event aggregator, then calls RefreshStatus; the user, rodeo-configuration and refresh events
 * call it again. A DispatcherTimer, created on the first rodeo change, keeps calling the turnout
 * check: every five seconds until a check runs with a rodeo and network, then at the configured
 * interval.
 */
using System;
using System.Configuration;
using System.Linq;

// Data and Logging
using Jalranor.Common.Logging;
using Jalranor.Common.Util;

// Events
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Caliburn.Micro;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Threading;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class StatusViewModel : ViewModelBase, IHandle<ChangeStatusBarInfoTextEvent>, 
													IHandle<ChangeStatusBarErrorTextEvent>,
													IHandle<RefreshStatusBarEvent>,
                                                    IHandle<UserChangedEvent>,
                                                    IHandle<RodeoConfigurationChangedEvent>
	{
		#region Properties

		private string _lastUploadTime { get; set; }
		public string LastUploadTime
		{
			get { return _lastUploadTime; }
			set
			{
				_lastUploadTime = value;
				NotifyOfPropertyChange(() => LastUploadTime);
			}
		}

		private string _lastArchiveTime { get; set; }
		public string LastArchiveTime
		{
			get { return _lastArchiveTime; }
			set
			{
				_lastArchiveTime = value;
				NotifyOfPropertyChange(() => LastArchiveTime);
			}
		}

		private string _alertText { get; set; }
		public string AlertText
		{
			get { return _alertText; }
			set
			{
				_alertText = value;
				NotifyOfPropertyChange(() => AlertText);
			}
		}

		private string _infoBoxText { get; set; }
		public string InfoBoxText
		{
			get { return _infoBoxText; }
			set
			{
				_infoBoxText = value;
				NotifyOfPropertyChange(() => InfoBoxText);
			}
		}

		#endregion

		public StatusViewModel(IUserSettingService userSettingService, 
								ITurnoutsAndTradesService turnoutsAndTradesService, 
								IRodeoService rodeoService)
									: base()
		{
			UserSettingService = userSettingService;
			TurnoutsAndTradesService = turnoutsAndTradesService;
			RodeoService = rodeoService;

			// These are static system events raised on thread-pool threads rather than the UI
			// thread.
			NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

			EventAggregator.Subscribe(this);
			RefreshStatus();
		}

		#region Private
		private IUserSettingService UserSettingService { get; }
		private ITurnoutsAndTradesService TurnoutsAndTradesService { get; }
		private IRodeoService RodeoService { get; }

		private bool _isNetworkAvailable;
		public bool IsNetworkAvailable
		{
			get { return _isNetworkAvailable; }
			set
			{
				_isNetworkAvailable = value;
				NotifyOfPropertyChange(() => IsNetworkAvailable);
			}
		}

		private bool _procomAvailable;
		public bool ProcomUpdatesAvailable
		{
			get { return _procomAvailable; }
			set
			{
				_procomAvailable = value;
				NotifyOfPropertyChange(() => ProcomUpdatesAvailable);
				NotifyOfPropertyChange(() => ProcomUpdateStatusNumber);
			}
		}

		/// <summary>
		/// 0 while a check is running, 1 when new items were found, -1 otherwise. Both properties
		/// it depends on raise its change notification from their setters.
		/// </summary>
		public int ProcomUpdateStatusNumber
		{
			get
			{
				return ProcomCheckInProgress
					? 0
					: (ProcomUpdatesAvailable ? 1 : -1);
			}
		}
		#endregion

		#region Network
		private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			CheckNetworkAvailability();
		}

		/// <summary> Check the availability of the network and send out a network changed event </summary>
		private void CheckNetworkAvailability()
		{
            // Because this method can be run from network availability change events, as well as manually
            // run at other times, the ApplicationState has a static variable for whether or not
            // the network is connected, so this value can be referenced in many places.
            // Decided to use this strategy to check network availability:
            // 1. Check if there is a network system connection; if so
            // 2. Check if the server is reachable; if so
            // 3. Assume internet connectivity is available.
            ApplicationState.IsNetworkConnected = IsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable()
														&& IsInternetAvailable();
            // Published after both flags are set, so handlers that read
            // ApplicationState.IsNetworkConnected see the new value. The DNS lookup in
            // IsInternetAvailable only runs when an interface is up, because && short-circuits.
            EventAggregator.Publish(new NetworkAvailabilityChangedEvent(IsNetworkAvailable));
        }

        /// <summary>
        /// A successful DNS resolution of the score service host counts as internet access; no
        /// connection is made to the server. Any URL containing 'localhost' counts as available
        /// without a lookup. Only SocketException is caught, so a missing ScoreServiceUrl setting,
        /// or any other exception type, escapes to the caller.
        /// </summary>
        private bool IsInternetAvailable()
        {
            try
            {
                var serverUrl = ConfigurationManager.AppSettings["ScoreServiceUrl"];

                // Check for development so we can work at on the offline mode
                if (serverUrl.Contains("localhost"))
                {
                        return true;
                }

                // Removes the protocol and forward slashes
                serverUrl = serverUrl.Replace("https://", "").Replace("/", "");
                Dns.GetHostEntry(serverUrl);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// When online, fetches the server's archive and upload times and copies them over the
        /// local rodeo wherever they differ at minute precision. For example, local 14:05:10 and
        /// server 14:05:50 both format as 14:05 and count as equal, while a null server date
        /// replaces a local one. The rodeo is saved only if something changed. The labels then show
        /// the local values or 'N/A', online or not.
        /// </summary>
        private async Task SetUpdateTimeStamps()
		{
			if (ActiveRodeoID.HasValue && ActiveRodeo != null)
			{
				if (IsNetworkAvailable)
				{
					var archiveUploadResponse = await RodeoService.GetArchiveUploadTimes(ActiveRodeo.ZensavanRodeoId);
					if (archiveUploadResponse != null && archiveUploadResponse.Success)
					{
						bool needsUpdating = false;
						// A rodeo never archived or uploaded gets null dates from the server.
						if (!ActiveRodeo.ArchivedDate.HasValue || ActiveRodeo.ArchivedDate.Value.ToString("MM/dd/yyyy HH:mm") != archiveUploadResponse.Result.ArchivedDate?.ToString("MM/dd/yyyy HH:mm"))
						{
							ActiveRodeo.ArchivedDate = archiveUploadResponse.Result.ArchivedDate;
							needsUpdating = true;
						}
						if (!ActiveRodeo.UploadedDate.HasValue || ActiveRodeo.UploadedDate.Value.ToString("MM/dd/yyyy HH:mm") != archiveUploadResponse.Result.UploadedDate?.ToString("MM/dd/yyyy HH:mm"))
						{
							ActiveRodeo.UploadedDate = archiveUploadResponse.Result.UploadedDate;
							needsUpdating = true;
						}

						// Update the local database with the correct dates
						if (needsUpdating)
						{
							await RodeoService.UpdateRodeo(ActiveRodeo);
						}
					}
				}
				
				if (ActiveRodeo.ArchivedDate.HasValue)
				{
					LastArchiveTime = ActiveRodeo.ArchivedDate.Value.ToString("MM/dd/yyyy HH:mm");
				}
				else
				{
					LastArchiveTime = "N/A";
				}
				if (ActiveRodeo.UploadedDate.HasValue)
				{
					LastUploadTime = ActiveRodeo.UploadedDate.Value.ToString("MM/dd/yyyy HH:mm");
				}
				else
				{
					LastUploadTime = "N/A";
				}
			}
		}

		/// <summary> Network availability has changed so update variables </summary>
		private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			// Takes the system flag directly, without the DNS check, and leaves
			// ApplicationState.IsNetworkConnected as it was. Only a change from offline to online
			// starts a timestamp refresh, and that refresh is not awaited.
			var oldValue = IsNetworkAvailable;

			IsNetworkAvailable = e.IsAvailable;
			EventAggregator.Publish(new NetworkAvailabilityChangedEvent(IsNetworkAvailable));

			if (oldValue == false && IsNetworkAvailable == true)
			{
				SetUpdateTimeStamps();
			}
		}

		#region Check For Turnouts
		/// <summary>
		/// Created by the first CheckForProcomUpdates call. Its Tick calls that method again, which
		/// stops the timer, adjusts the interval and restarts the timer after the check.
		/// </summary>
		private DispatcherTimer _procomUpdateTimer = null;
		private bool _procomCheckInProgress = false;
		private bool _useRealTimeScoring = false;
		/// <summary>
		/// Stays false until a check runs with a rodeo id above zero and network available; until
		/// then the timer interval is five seconds.
		/// </summary>
		private bool _didFirstProcomCheckWithRodeoId = false;
		/// <summary>
		/// Zero means the interval has not yet been read from settings; it is filled once, on the
		/// first check.
		/// </summary>
		private int _procomCheckIntervalSeconds = 0;
		public bool ProcomCheckInProgress
		{
			get { return _procomCheckInProgress; }
			set
			{
				_procomCheckInProgress = value;
				NotifyOfPropertyChange(() => ProcomCheckInProgress);
				NotifyOfPropertyChange(() => ProcomUpdateStatusNumber);
			}
		}
		public bool UseRealTimeScoring
		{
			get { return _useRealTimeScoring; }
			set
			{
				_useRealTimeScoring = value;
				NotifyOfPropertyChange(() => UseRealTimeScoring);
			}
		}
		private void procomUpdateTimer_Tick(object sender, EventArgs e)
		{
			CheckForProcomUpdates();
		}
		/// <summary>
		/// Runs on the UI thread, from the timer or a rodeo change. A call that arrives while
		/// another check is awaiting skips the server request and keeps the current result; the
		/// earlier check restarts the timer when it finishes. Otherwise the result starts as false,
		/// so a missing rodeo, no network, or an unsuccessful response clears the indicator.
		/// </summary>
		private async void CheckForProcomUpdates()
		{
			// Return current procom updates available status in case anything fails below
			var newUpdates = ProcomUpdatesAvailable;
			var originalNewUpdates = ProcomUpdatesAvailable;

			if (_procomCheckIntervalSeconds == 0)
			{
				var checkInterval = Jalranor.SecretarySystem.Client.Properties.Settings.Default.RodeoTurnoutCheckIntervalMinutes;
				// A setting of zero or less falls back to 30 minutes, which is 1800 seconds; a
				// setting of 15 gives 900 seconds.
				if (checkInterval <= 0) { checkInterval = 30; }
				_procomCheckIntervalSeconds = checkInterval * 60;
			}

			if (_procomUpdateTimer == null)
			{
				_procomUpdateTimer = new DispatcherTimer();
				_procomUpdateTimer.Tick += new EventHandler(this.procomUpdateTimer_Tick);
			}

			//This code adds some frequent checking on startup until realtime checks find a rodeo ID.
			//After that it goes back to the normal check interval.
			try
			{
				// The timer is stopped first, so no tick fires while the interval changes or while
				// the awaited request runs.
				if (_procomUpdateTimer.IsEnabled)
				{
					_procomUpdateTimer.Stop();
				}
				if(!_didFirstProcomCheckWithRodeoId)
				{
					var startUpInterval = 5;
					if (_procomUpdateTimer.Interval.TotalSeconds != startUpInterval)
					{
						_procomUpdateTimer.Interval = new TimeSpan(0, 0, startUpInterval);
					}
				}
				else
				{
					if(_procomUpdateTimer.Interval.TotalSeconds != _procomCheckIntervalSeconds)
					{
						_procomUpdateTimer.Interval = new TimeSpan(0, 0, _procomCheckIntervalSeconds);
					}
				}
			}
			catch(Exception)
			{ }

			if (!ProcomCheckInProgress)
			{
				ProcomCheckInProgress = true;
				newUpdates = false;
				try
				{
					// 0 when no rodeo is active, which skips the request; the base class's RodeoId
					// is passed alongside it.
					var rodeoId = ActiveRodeo != null ? ActiveRodeo.ZensavanRodeoId : 0;
					var localRodeoId = this.RodeoId;

					if (rodeoId > 0 && (this.IsNetworkAvailable))
					{
						_didFirstProcomCheckWithRodeoId = true;
						if (_procomUpdateTimer.Interval.TotalSeconds != _procomCheckIntervalSeconds)
						{
							_procomUpdateTimer.Interval = new TimeSpan(0, 0, _procomCheckIntervalSeconds);
						}

						var newItemsResponse = await TurnoutsAndTradesService.CheckForNewTurnoutsAndTrades(rodeoId, localRodeoId);
						if (newItemsResponse != null && newItemsResponse.Success && newItemsResponse.Result != null)
						{
							if (newItemsResponse.Result.HasNewActions)
							{
								newUpdates = true;
							}
						}
					}
				}
				catch (Exception ex)
				{
					LoggerService.Instance.Log(LogLevel.Error, ex, $"Error checking for new Turnouts: {ex.Message.SafeTrim()}", null, this.RodeoId);
				}
				finally
				{
					// Cleared in finally, so a failed request cannot leave every later check
					// skipped.
					ProcomCheckInProgress = false;
				}

				try
				{
					if (_procomUpdateTimer.IsEnabled) { 
						_procomUpdateTimer.Stop();
					}
					// Restarting here begins a fresh interval measured from the end of this check.
					_procomUpdateTimer.Start();
				}
				catch (Exception ex)
				{
					LoggerService.Instance.Log(LogLevel.Error, ex, $"Error stopping timer when checking for new Turnouts: {ex.Message.SafeTrim()}", null, this.RodeoId);
				}
			}

			ProcomUpdatesAvailable = newUpdates;
			// Logs only when the value changes from false to true, so a run of positive checks
			// adds one entry, not one per tick.
			if(newUpdates != originalNewUpdates && newUpdates)
			{
				// if procom updates available changes to true, add log entry 
				LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeNotifications, $"Updated status on screen to indicate there are new Turnouts available for Rodeo #{ActiveRodeo?.Number ?? 0} - {ActiveRodeo?.Name ?? ""}.", "StatusView", "", null, "", this.RodeoId);
			}
		}
		#endregion

		#region Event Actions

		public void Handle(ChangeStatusBarInfoTextEvent message)
		{
			InfoBoxText = message.Payload;
		}

		public void Handle(ChangeStatusBarErrorTextEvent message)
		{
			AlertText = message.Payload;
		}

		/// <summary>
		/// Clears any alert before refreshing; the user and rodeo-configuration handlers leave
		/// existing text in place.
		/// </summary>
		public void Handle(RefreshStatusBarEvent message)
		{
			InfoBoxText = message.Payload;
			AlertText = string.Empty;
			RefreshStatus();
		}

        public void Handle(UserChangedEvent message)
        {
			RefreshStatus();
		}

        public void Handle(RodeoConfigurationChangedEvent message)
        {
			RefreshStatus();
		}

		/// <summary>
		/// SetUpdateTimeStamps is started without awaiting, and it reads IsNetworkAvailable before
		/// CheckNetworkAvailability updates it, so it sees the previous availability value. On the
		/// call from the constructor that value is false, so only local dates are shown.
		/// </summary>
		private Task RefreshStatus()
		{
			SetUpdateTimeStamps();
			CheckNetworkAvailability();
			return CheckRealTimeScoring();
		}

		/// <summary>
		/// Returns without changing anything when ApplicationState.CurrentUser is null. Otherwise
		/// the flag is true only when the request succeeds and its text parses as true with
		/// StringUtil.DoBoolParseFromString.
		/// </summary>
		private async Task CheckRealTimeScoring()
		{
			if (ApplicationState.CurrentUser == null)
			{ return; }

			var res = await UserSettingService.GetUserSetting(UserSettingType.UseRealTimeScoring);
			UseRealTimeScoring = res.Success && StringUtil.DoBoolParseFromString(res.Result);
		}

		/// <summary>
		/// Calls the base handler first, then the turnout check, which creates and starts the
		/// polling timer on the first rodeo change, then a full status refresh.
		/// </summary>
		public override void Handle(RodeoChangedEvent message)
		{
			base.Handle(message);
			CheckForProcomUpdates();
			RefreshStatus();
		}
		#endregion
	}
}
