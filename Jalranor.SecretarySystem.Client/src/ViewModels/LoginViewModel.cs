/*
 * Signs a user in and prepares the shared application state before moving to the home view.
 * DoLogin authenticates on a thread-pool thread, then stores the returned token and account in
 * static state (WebApiHelper, ApplicationState, the logger) before restoring the user's saved
 * selections into StateManager. LoginAsGuest skips authentication and creates a guest Account
 * instead. Both paths end in Proceed, which resolves the active rodeo and event, publishes a
 * UserChangedEvent and navigates home. Only a real login starts the background offline-data
 * download.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.WebApi;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private SecureString _password;
        private string _username;
        private bool _showSpinner;

        public LoginViewModel(ISecurityService securityService,
            IRodeoService rodeoService, 
            IApplicationSettingService applicationSettingService, 
            IAccountWebApiClient tokenWebApiClient,
            IUserSettingService userSettingService)
        {
            SecurityService = securityService;
            RodeoService = rodeoService;
            ApplicationSettingService = applicationSettingService;
            TokenWebApiClient = tokenWebApiClient;
            UserSettingService = userSettingService;

            Title = "Login";
        }

        /// <summary>
        /// Focuses the username field, then calls the heartbeat on the thread pool so the view is
        /// not blocked; the call is not awaited and its result is ignored.
        /// </summary>
        public void Loaded()
        {
            FocusManager.SetFocus(this, "Username");

            Task.Run(() => { TokenWebApiClient.Heartbeat(); });
        }

        /// <summary>
        /// Runs fire-and-forget, so Proceed continues without waiting. A successful download is
        /// stored as the ContestantOnlineFile application setting; on failure only the exception is
        /// logged and no setting is written.
        /// </summary>
        public void LoadOffline()
        {
            Task.Run(async () =>
            {
                var data = TokenWebApiClient.GetOffline();
                if (data.Success)
                {
                    await ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.ContestantOnlineFile, data.Result);
                }
                else
                {
                    LoggerService.Instance.Error(data.Exception, null);
                }
            });
        }

        private ISecurityService SecurityService { get; }
        
        private IRodeoService RodeoService { get; }

        private IApplicationSettingService ApplicationSettingService { get; }

        private IAccountWebApiClient TokenWebApiClient { get; set; }

        private IUserSettingService UserSettingService { get; set; }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                NotifyOfPropertyChange(nameof(Username));
            }
        }

        public SecureString Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOfPropertyChange(nameof(Password));
            }
        }

        public bool ShowSpinner
        {
            get { return _showSpinner; }
            set
            {
                _showSpinner = value;
                NotifyOfPropertyChange(nameof(ShowSpinner));
            }
        }

        public void ForgotPassword()
        {
            Process.Start(new ProcessStartInfo("https://association.example/User/PasswordReset.aspx") { UseShellExecute = true });
        }

        public void ChangePassword()
        {
            Process.Start(new ProcessStartInfo("https://association.example/User/PasswordReset.aspx") { UseShellExecute = true });
        }

        /// <summary>
        /// The spinner is cleared on the success, failure and exception paths alike. Proceed is
        /// called outside the try, so only a successful login with settings loaded reaches it, and
        /// exceptions it throws are not handled by this catch.
        /// </summary>
        public async Task DoLogin()
        {
            try
            {
                ShowSpinner = true;
                // The blocking Login call runs on the thread pool so the spinner can render while
                // it waits.
                var response = await Task.Run(() => SecurityService.Login(Username, Password));
                ShowSpinner = false;

                // A rejected login shows the service's message and leaves the current user, token
                // and settings unchanged.
                if (!response.Success)
                {
                    ShowMessage("Secretary System", response.Message);
                    return;
                }

                // The token and current user are set before any settings or rodeo lookups run.
                WebApiHelper.SecurityToken = response.Result.AccessToken;
                ApplicationState.CurrentUser = response.Result;
                LoggerService.Instance.UserName = Username;

                // Load user settings
                await LoadUserSettingsAsync();
            }
            catch (Exception ex)
            {
                ShowSpinner = false;
                LoggerService.Instance.Log(LogLevel.Error, ex, $"Error logging in for user: {Username}", null, null);
                ShowMessage("An error occurred trying to log in");
                return;
            }

            await Proceed(true);
        }

        /// <summary>
        /// Each setting is read separately, and a failed read yields null before parsing.
        /// SelectedEventId is parsed as an int and cast straight to EventSelectionIds.
        /// </summary>
        private async Task LoadUserSettingsAsync()
        {
            StateManager.SelectedSectionNumber = await GetNullableIntSettingAsync(UserSettingType.SelectedSectionNumber);
            StateManager.SelectedCompetitionId = await GetIntSettingAsync(UserSettingType.SelectedCompetitionID);
            StateManager.SelectedGoId = await GetIntSettingAsync(UserSettingType.SelectedGoID);
            StateManager.SelectedEventId = (EventSelectionIds)await GetIntSettingAsync(UserSettingType.SelectedEventId);
            var rodeo = await GetNullableIntSettingAsync(UserSettingType.SelectedRodeoID);
            // A null, zero or negative stored rodeo id leaves ApplicationState.ActiveRodeo as it
            // was; a value such as 12 loads rodeo 12.
            if (rodeo != null && rodeo > 0)
                ApplicationState.ActiveRodeo= await RodeoService.Get((int)rodeo);
        }

        private async Task<int> GetIntSettingAsync(UserSettingType type)
        {
            return IntegerUtil.Parse(await GetStringSetting(type));
        }

        private async Task<int?> GetNullableIntSettingAsync(UserSettingType type)
        {
            return IntegerUtil.ParseNullable(await GetStringSetting(type));
        }

        private async Task<string> GetStringSetting(UserSettingType type)
        {
            var setting = await UserSettingService.GetUserSetting(type, "");
            // A failed lookup becomes null rather than an error, so the parse helpers decide the
            // value used for missing settings.
            return setting.Success ? setting.Result : null;
        }

        /// <summary>
        /// The warning is shown before any state changes. No token is set for a guest, and
        /// Proceed(false) skips the offline download.
        /// </summary>
        public async Task LoginAsGuest()
        {
            ShowMessage("You will not be able to download, upload, archive or restore a rodeo until you login as a non-guest user.");
            
            ApplicationState.CurrentUser = new Account { IsGuest = true };

            // Load user settings
            await LoadUserSettingsAsync();
            await Proceed(false);
        }

        /// <summary>
        /// The offline download, when requested, starts first but is not awaited. The active rodeo
        /// is resolved before the active event, and the UserChangedEvent is published only after
        /// both, just before navigation.
        /// </summary>
        private async Task Proceed(bool loadOffline)
        {
            if (loadOffline)
            {
                LoadOffline();
            }

            await GetActiveRodeo();
            await GetActiveEvent();

            EventAggregator.Publish(new UserChangedEvent(ApplicationState.CurrentUser));
            GoHome();
        }
    }
}
