/*
 * Backs a settings dialog that loads connection, print and layout settings into bindable
 * properties, saves them again on confirm, and applies a font size chosen from three buttons.
 * LoadData fills the text boxes and the reset label, and OkButton writes the connection values
 * back and publishes a close event. The font buttons save first and then read the value back
 * before broadcasting it. The database-reset checkbox only changes the label here; when confirmed,
 * OkButton deletes the stored reset date.
 */
using System;
using System.Threading.Tasks;

using Caliburn.Micro;

using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels {
    /// <summary>
    /// Each public property raises a change notification so the bound view follows it; only
    /// ResetDatabase has side effects in its setter.
    /// </summary>
    public class SettingsViewModel : ViewModelBase {
        #region  private variables
        private string _lowButtonText;
        private string _midButtonText;
        private string _highButtonText;
        private bool _showResetFlag;
        private bool _showResetWarning;
        private bool _resetDatabase;
        private string _resetWarningText;
        /// <summary>
        /// Holds the "Last DB Reset" label built in GetResetDBText, so unchecking ResetDatabase can
        /// restore it. It stays null until LoadData has run.
        /// </summary>
        private string _lastReset;
        private string _ipBox;
        private string _portBox;
        private string _usernameBox;
        private string _passwordBox;
        private bool _showPrintDialogBox;
        private bool _useNfrPointsEntryLayout;
        #endregion

        #region  private properties
        private IApplicationSettingService ApplicationSettingService { get; }
        private IUserSettingService UserSettingService { get; }

        #endregion

        /// <summary>
        /// The three button captions match the size strings that Low, Mid and High save. The reset
        /// controls follow the current user's IsAdmin flag, and with no signed-in user both are
        /// hidden.
        /// </summary>
        public SettingsViewModel(IEventAggregator eventAggregator, IApplicationSettingService applicationSettingService, IUserSettingService userSettingService) {
            this.LowButtonText = "Small";
            this.MidButtonText = "Medium";
            this.HighButtonText = "Large";
            this.ApplicationSettingService = applicationSettingService;
            this.UserSettingService = userSettingService;
            if(ApplicationState.CurrentUser != null) {
                ShowResetFlag = ApplicationState.CurrentUser.IsAdmin;
                ShowResetWarning = ApplicationState.CurrentUser.IsAdmin;
            } else {
                ShowResetFlag = false;
                ShowResetWarning = false;
            }
        }

        #region  public variables
        public bool ShowResetFlag {
            get {
                return _showResetFlag;
            }

            set {
                _showResetFlag = value;
                NotifyOfPropertyChange(()=>ShowResetFlag);
            }
        }
        public bool ShowResetWarning {
            get {
                return _showResetWarning;
            }

            set {
                _showResetWarning = value;
                NotifyOfPropertyChange(()=>ShowResetWarning);
            }
        }

        /// <summary>
        /// Checking the box forces the warning visible and swaps in the restart notice. Unchecking
        /// puts back the saved last-reset text but leaves ShowResetWarning as it is, so a non-admin
        /// who checks it keeps seeing the label. Unchecking before LoadData sets the text to null.
        /// </summary>
        public bool ResetDatabase {
            get {
                return _resetDatabase;
            }

            set {
                _resetDatabase = value;
                if(value) {
                    ShowResetWarning = true;
                    ResetWarningText = "DB will reset on next restart.";
                } else {
                    ResetWarningText = _lastReset;
                }
                NotifyOfPropertyChange(()=>ResetDatabase);
            }
        }

        public string ResetWarningText {
            get {
                return _resetWarningText;
            }

            set {
                _resetWarningText = value;
                NotifyOfPropertyChange(()=>ResetWarningText);
            }
        }

        public string LowButtonText {
            get {
                return _lowButtonText;
            }

            set {
                _lowButtonText = value;
                NotifyOfPropertyChange(()=>LowButtonText);
            }
        }
        public string MidButtonText {
            get {
                return _midButtonText;
            }

            set {
                _midButtonText = value;
                NotifyOfPropertyChange(()=>MidButtonText);
            }
        }
        public string HighButtonText {
            get {
                return _highButtonText;
            }

            set {
                _highButtonText = value;
                NotifyOfPropertyChange(()=>HighButtonText);
            }
        }

        public string IpBox {
            get {
                return _ipBox;
            }

            set {
                _ipBox = value;
                NotifyOfPropertyChange(()=>IpBox);
            }
        }

        public string PortBox {
            get {
                return _portBox;
            }

            set {
                _portBox = value;
                NotifyOfPropertyChange(()=>PortBox);
            }
        }

        public string UsernameBox {
            get {
                return _usernameBox;
            }

            set {
                _usernameBox = value;
                NotifyOfPropertyChange(()=>UsernameBox);
            }
        }

        public string PasswordBox {
            get {
                return _passwordBox;
            }

            set {
                _passwordBox = value;
                NotifyOfPropertyChange(()=>PasswordBox);
            }
        }

        public bool ShowPrintDialogBox {
            get {
                return _showPrintDialogBox;
            }

            set {
                _showPrintDialogBox = value;
                NotifyOfPropertyChange(()=>ShowPrintDialogBox);
            }
        }

        public bool UseNfrPointsEntryLayout {
            get {
                return _useNfrPointsEntryLayout;
            }

            set {
                _useNfrPointsEntryLayout = value;
                NotifyOfPropertyChange(()=>UseNfrPointsEntryLayout);
            }
        }
        #endregion

        #region  public methods
        /// <summary>
        /// Each setting but the reset date is read by blocking on .Result, so the method runs
        /// synchronously until the final await.
        /// </summary>
        public async Task LoadData() {
            IpBox = this.ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.IPAddress).Result;
            PortBox = this.ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.Port).Result;
            PasswordBox = this.ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.Password).Result;
            UsernameBox = this.ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.Username).Result;
            // Convert.ToBoolean on a string gives false for null, accepts "True" or "False" in any
            // case, and throws FormatException for any other text, such as "1".
            ShowPrintDialogBox =
                Convert.ToBoolean(this.ApplicationSettingService
                                      .GetApplicationSetting(ApplicationSettingType.ShowPrintDialog).Result);
            this.UseNfrPointsEntryLayout = PointsEntryLayout.UseNfrLayout(this.ApplicationSettingService);
            // Awaited last so that _lastReset is set before the user can toggle ResetDatabase.
            await GetResetDBText();
        }
        #endregion

        /// <summary>
        /// Builds the label from the awaited user setting's Result under the "system" key, giving
        /// "Last DB Reset: " followed by that value. It also copies the label into _lastReset for
        /// the ResetDatabase setter.
        /// </summary>
        private async Task GetResetDBText() {

            ResetWarningText =
                "Last DB Reset: " + (await UserSettingService.GetUserSetting(UserSettingType.ResetDBDate, "system"))
                                                             .Result;
                // Copied after the assignment, so the field holds exactly the displayed label with
                // its prefix.
                _lastReset = ResetWarningText;
        }

        /// <summary>
        /// Each size button awaits the save before SetUniversalFont reads the setting back. Without
        /// that await the published event could carry the previous size.
        /// </summary>
        public async Task Low() {
            await SaveFontSize("Small");
            SetUniversalFont();
            // Low, Mid and High close the dialog with true, no argument and false respectively.
            this.TryClose(true);
        }

        public async Task Mid() {
            await SaveFontSize("Medium");
            SetUniversalFont();
            this.TryClose();
        }

        public async Task High() {
            await SaveFontSize("Large");
            SetUniversalFont();
            this.TryClose(false);
        }

        private async Task SaveFontSize(string size) {
            await this.ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.FontSize, size);
        }

        /// <summary>
        /// Publishes whatever CheckApplicationSetting returns for FontSize, not the value just
        /// passed to SaveFontSize, so it can also be called alone to rebroadcast the stored size.
        /// </summary>
        public void SetUniversalFont() {
            string size = this.ApplicationSettingService.CheckApplicationSetting(ApplicationSettingType.FontSize);
            EventAggregator.Publish(new Events.FontScaleChangedEvent(size));
        }

        /// <summary>
        /// Saves the four connection fields and the layout flag one after another, each awaited.
        /// The flag goes through bool.ToString, so it is stored as "True" or "False".
        /// </summary>
        public async Task OkButton() {
            await this.ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.IPAddress, IpBox);
            await this.ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.Port, PortBox);
            await this.ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.Password, PasswordBox);
            await this.ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.Username, UsernameBox);
            await this.ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.UseNfrPointsEntryLayout, this.UseNfrPointsEntryLayout.ToString());
            // The reset itself does not happen here; the stored reset date is only deleted when
            // the box is checked, and the call is not awaited.
            if (this.ResetDatabase) {
                UserSettingService.DeleteUserSetting(UserSettingType.ResetDBDate);
            }

            // The close event is published with true once the saves have finished.
            this.EventAggregator.Publish(new Events.PopupCloseEvent(true));
        }
    }
}
