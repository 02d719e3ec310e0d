/*
 * Backs the screen where a user picks a rodeo season, filters the rodeos offered for it, and
 * downloads or restores one of them into local data. Activation loads the seasons, and choosing a
 * season starts a list load from the rodeo service. The list is shown through a filtered
 * collection view whose current item drives the heading and message. Picking a rodeo resets the
 * whole-or-partial download choice and the per-type options. DownloadRodeo runs the download
 * runner off the UI thread, and on success saves the rodeo as the selected one and publishes a
 * rodeo-changed event. One cancellation source is shared by the list load, the download and
 * CancelDownload, and RestoreMode switches the texts and the service calls between download and
 * restore.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels {
    using Caliburn.Micro;
    using Common.Enum;
    using Common.Util;
    using Data.Local.Entity;
    using Events;
    using FontAwesome.WPF;
    using Helpers;
    using Jalranor.SecretarySystem.Services;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Download;
    using Jalranor.SecretarySystem.Services.Download.Common;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Heading, Message, MessageTextStyle and ErrorBoxStyle are plain strings the view binds to.
    /// Style names containing "Danger", such as "StandardDanger" or "ErrorBoxDanger", mark an error
    /// state, while "LightGrayTextBlock" marks a normal one.
    /// </summary>
    public class RodeoDownloadViewModel : ViewModelBase {

        #region Private variable declarations

        /// <summary>
        /// False until set, so a new instance works in download mode. The setter reloads the list
        /// and notifies the texts that depend on the mode.
        /// </summary>
        private bool _restoreMode;
        private ObservableCollection<Rodeo> _rodeos;
        private Rodeo _selectedRodeo;
        private bool _rodeoComplete;
        private bool _inProgress;
        /// <summary>
        /// The specific download kinds offered for a partial download, filled lazily by
        /// GetDownloadTypes(false).
        /// </summary>
        private ObservableCollection<Models.DownloadTypeModel> _downloadTypes = new ObservableCollection<Models.DownloadTypeModel>();
        /// <summary>
        /// Holds the whole-download choice (All) and the Partial Download choice, filled lazily by
        /// GetDownloadTypes(true).
        /// </summary>
        private ObservableCollection<Models.DownloadTypeModel> _mainDownloadTypes = new ObservableCollection<Models.DownloadTypeModel>();

        /// <summary>
        /// Shared by UpdateRodeosData, DownloadRodeo and CancelDownload. The first two reuse it
        /// unless it is null or already cancelled, so after a cancel the next call gets a fresh
        /// source and is not cancelled at once.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _heading;
        private string _message;
        private bool _filterOnlySecretaryOfRecord;
        /// <summary>
        /// Built lazily by RodeosView from _rodeos, and set to null around each swap of the
        /// collection so that a later read builds a view over the new one.
        /// </summary>
        private ICollectionView _rodeosView;
        private Models.SelectionModelBase<int> _selectedRodeoSeason;
        private ObservableCollection<Models.DownloadTypeModel> _selectedDownloadTypes;
        private Models.DownloadTypeModel _selectedMainDownloadType;
        private IApplicationSettingService ApplicationSettingService;
        private IPayoffCalculationService _payoffCalculationService;

        private ISecurityService SecurityService;
        private string _messageTextStyle;
        private string _errorBoxStyle;

        #endregion

        /// <summary>
        /// Runs with RestoreMode still false, so Title becomes "Download Rodeo" and Heading "Select
        /// a Rodeo to Download". The progress handler is attached once here.
        /// </summary>
        public RodeoDownloadViewModel(
          IRodeoService rodeoService,
          IApplicationSettingService applicationSettingService,
          IUserSettingService userSettingService,
          IWindowManager windowManager,
          IDownloadRunner downloadRunner,
          IPayoffCalculationService payoffCalculationService,
          ISecurityService securityService) {
            this.RodeoService = rodeoService;
            this.WindowManager = windowManager;
            this.SetTitle();
            this.Heading = "Select a Rodeo to " + this.Operation();
            this.ApplicationSettingService = applicationSettingService;
            this.PayoffCalculationService = payoffCalculationService;
            this.UserSettingService = userSettingService;
            this.SecurityService = securityService;
            this.DownloadRunner = downloadRunner;
            this.DownloadRunner.ProgressChanged += new DownloadRunner.ProgressChangedEventHandler(this.DownloadRunnerProgressChangedHandler);
            this.ErrorBoxStyle = "ErrorBoxBorderStyleInactive";
            this.RodeoSeasons = new ObservableCollection<Models.SelectionModelBase<int>>();
        }

        #region Public Properties

        public ObservableCollection<Models.SelectionModelBase<int>> RodeoSeasons { get; }

        /// <summary>
        /// Copies the four navigation warning values from the event payload onto this view model's
        /// properties of the same names.
        /// </summary>
        public void Handle(WarnOnNavigationEvent message) {
            Models.WarnOnNavigationModel payload = message.Payload;
            this.WarnOnNavigation = payload.WarnOnNavigation;
            this.WarnOnNavigationTitle = payload.Title;
            this.WarnOnNavigationMessage = payload.Message;
            this.BlockNavigation = payload.BlockNavigation;
        }

        /// <summary>
        /// Each progress report overwrites Message rather than appending to it, so only the latest
        /// runner text shows.
        /// </summary>
        private void DownloadRunnerProgressChangedHandler(object sender, Jalranor.SecretarySystem.Services.Download.Events.ProgressEventArgs e) {
            this.Message = e.Message;
        }

        /// <summary>
        /// LoadInit is started but not awaited, so the base activation runs while seasons are still
        /// loading. Selecting a season at the end of LoadInit then starts the rodeo list load.
        /// </summary>
        protected override void OnActivate() {
            LoadInit(true);
            base.OnActivate();
        }

        public IUserSettingService UserSettingService { get; }

        public Models.SelectionModelBase<int> SelectedRodeoSeason {
            get {
                return _selectedRodeoSeason;
            }
            set {
                _selectedRodeoSeason = value;

                // Setting null only stores the value and notifies; no list load is started.
                if (_selectedRodeoSeason != null) {
                    // The list load runs without being awaited. A failure or cancellation clears
                    // the busy state and shows a message here, and a quick second change of
                    // season can overlap with the first load.
                    UpdateRodeosData(true).ContinueWith(ShowRodeoListLoadFailure);
                }
                NotifyOfPropertyChange(() => SelectedRodeoSeason);
            }
        }
        public IRodeoService RodeoService { get; set; }
        public IWindowManager WindowManager { get; set; }
        private string _filter { get; set; }
        /// <summary>
        /// The getter turns null into an empty string. The setter acts only on a real change and
        /// refreshes the view, so RodeosFilter runs again on every rodeo.
        /// </summary>
        public string Filter {
            get {
                if (string.IsNullOrEmpty(_filter)) {
                    return string.Empty;
                }
                return _filter;
            }
            set {
                if (_filter != value) {
                    this._filter = value;
                    this.NotifyOfPropertyChange("Filter");
                    if (this.RodeosView != null) {
                        this.RodeosView.Refresh();
                        this.NotifyOfPropertyChange("RodeosView");
                    }
                }
            }
        }
        /// <summary>
        /// If no view exists yet, reading RodeosView here builds one over the new collection;
        /// otherwise the existing view is only refreshed. That is why UpdateRodeosData sets
        /// _rodeosView to null around each swap.
        /// </summary>
        public ObservableCollection<Rodeo> Rodeos {
            get {
                return this._rodeos;
            }
            set {
                this._rodeos = value;
                this.NotifyOfPropertyChange("Rodeos");
                this.RodeosView.Refresh();
                this.NotifyOfPropertyChange("RodeosView");
            }
        }
        /// <summary>
        /// Wraps _rodeos in the WPF default view, then hooks RodeoSelectionChanged to its
        /// current-item changes and sets RodeosFilter as its filter. If no view is returned nothing
        /// is cached, so the setup is tried again on the next read.
        /// </summary>
        public ICollectionView RodeosView {
            get {
                if (this._rodeosView == null) {
                    this._rodeosView = CollectionViewSource.GetDefaultView((object)this._rodeos);
                    if (this._rodeosView != null) {
                        this._rodeosView.CurrentChanged += new EventHandler(this.RodeoSelectionChanged);
                        this._rodeosView.Filter = new Predicate<object>(this.RodeosFilter);
                        this._rodeosView.Refresh();
                        this.NotifyOfPropertyChange("RodeosView");
                    }
                }
                return this._rodeosView;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Used as is in headings and titles, and lowered in messages, e.g. "Retrieving List of
        /// Rodeos for restore...".
        /// </summary>
        private string Operation() {
            return this.RestoreMode ? "Restore" : "Download";
        }

        /// <summary>
        /// Resets both styles, then rewrites the texts only while nothing runs and RodeoComplete is
        /// false. For a rodeo with a positive ZensavanRodeoId, local data brings an overwrite
        /// warning. Otherwise download mode brings the partial-download note, and restore mode
        /// clears the message. UpdateRodeosData ends by setting RodeoComplete to true, so after a
        /// completed list load only the styles change here.
        /// </summary>
        private void DoRodeoSelectionChanged() {
            this.MessageTextStyle = "LightGrayTextBlock";
            this.ErrorBoxStyle = "ErrorBoxBorderStyleInactive";

            if (!this.InProgress && !this.RodeoComplete) {
                this.Heading = string.Format("Click the {0} button to get the Rodeo data", (object)this.Operation());
                if (this.SelectedRodeo != null && this.SelectedRodeo.ZensavanRodeoId > 0) {
                    if (this.SelectedRodeo.ExistsLocally) {
                        this.Message = string.Format("Data for this Rodeo exists locally.  Doing a {0} will overwrite your existing data.", (object)this.Operation().ToLower());
                    }
                    else if (!this.RestoreMode) {
                        this.Message = "Partial Downloads are only available for rodeos that have previously been downloaded/restored locally";
                    }
                    else {
                        this.Message = string.Empty;
                    }
                }
                else {
                    this.Message = string.Empty;
                }
            }
        }

        /// <summary>
        /// Called by the view whenever its current item changes; SelectedRodeo's setter runs the
        /// same logic directly.
        /// </summary>
        private void RodeoSelectionChanged(object sender, EventArgs e) {
            this.DoRodeoSelectionChanged();
        }

        /// <summary>
        /// Starts from true, so every rodeo passes when both filters are off. The
        /// secretary-of-record switch keeps only rodeos with UserIsSecretaryOfRecord set. A
        /// non-empty Filter then decides alone: a match on trimmed city or name, ignoring case, or
        /// a number or state code containing the text as typed. Example: "abi" matches the city
        /// "Abilene".
        /// </summary>
        private bool RodeosFilter(object sender) {
            bool flag = true;
            if (this.FilterOnlySecretaryOfRecord)
                flag = (sender as Rodeo).UserIsSecretaryOfRecord;
            if (this.Filter != null && this.Filter != string.Empty)
                flag = StringUtil.SafeTrim((sender as Rodeo).RodeoCity).ToUpper().Contains(this.Filter.ToUpper()) || StringUtil.SafeTrim((sender as Rodeo).Name).ToUpper().Contains(this.Filter.ToUpper()) || (sender as Rodeo).Number.ToString().Contains(this.Filter) || (sender as Rodeo).StateCode.ToString().Contains(this.Filter);
            return flag;
        }

        /// <summary>
        /// Clearing Filter goes through its setter, so the view refreshes and shows again every
        /// rodeo that passes the secretary-of-record switch.
        /// </summary>
        public void SearchBtn() {
            this.Filter = string.Empty;
        }

        public Rodeo SelectedRodeo {
            get {
                return this._selectedRodeo;
            }
            // Fills either download type list if it is still empty, then resets the main choice to
            // All. For each specific type it clears the selection and asks RodeoService whether
            // that type is enabled for the new rodeo, which may be null. The dependent flags are
            // then notified and the texts recomputed.
            set {
                this._selectedRodeo = value;

                if (_mainDownloadTypes == null || _mainDownloadTypes.Count == 0) {
                    this.GetDownloadTypes(true);
                }

                if (_downloadTypes == null || _downloadTypes.Count == 0) {
                    this.GetDownloadTypes(false);
                }

                // The main choice goes back to All on every rodeo change, so
                // PartialDownloadOptionsEnabled stays false until the user picks Partial Download
                // again.
                this.SelectedMainDownloadType = this.MainDownloadTypes.Where(x => x.SelectionItem == DownloadType.All).FirstOrDefault();
                this.DownloadTypes.ToList()
                    .ForEach(x => {
                        x.IsSelected = false;
                        x.IsEnabled = this.RodeoService.GetDownloadTypeEnabled(x.SelectionItem, this._selectedRodeo);
                    });

                this.NotifyOfPropertyChange("SelectedRodeo");
                this.NotifyOfPropertyChange("IsSelected");
                this.NotifyOfPropertyChange("DownloadOptionsEnabled");
                this.NotifyOfPropertyChange("PartialDownloadOptionsEnabled");
                this.NotifyOfPropertyChange("SelectedMainDownloadType");
                DoRodeoSelectionChanged();
            }
        }

        public bool RestoreMode {
            get {
                return this._restoreMode;
            }
            set {
                // A set to the current value is ignored. Otherwise the heading is rebuilt and, if
                // a list was already loaded, it is reloaded, because GetDownloadList receives
                // !RestoreMode. Every text that depends on the mode is then notified.
                if (this._restoreMode != value) {
                    this._restoreMode = value;
                    this.NotifyOfPropertyChange("RestoreMode");
                    this.Heading = "Select a Rodeo to " + this.Operation();
                    if (this._rodeos != null) {
                        UpdateRodeosData(true).ContinueWith(ShowRodeoListLoadFailure);
                        this.NotifyOfPropertyChange("Rodeos");
                        this.NotifyOfPropertyChange("Title");
                        this.NotifyOfPropertyChange("SubTitle");
                        this.NotifyOfPropertyChange("IsSelected");
                        this.NotifyOfPropertyChange("InProgress");
                        this.NotifyOfPropertyChange("DownloadButtonText");
                        this.NotifyOfPropertyChange("DownloadOptionsVisible");
                        this.NotifyOfPropertyChange("DownloadOptionsEnabled");
                        this.NotifyOfPropertyChange("PartialDownloadOptionsEnabled");
                        this.NotifyOfPropertyChange("Progress");
                        this.NotifyOfPropertyChange("Message");
                        this.NotifyOfPropertyChange("Heading");
                    }
                }
            }
        }
        public bool FilterOnlySecretaryOfRecord {
            get {
                return this._filterOnlySecretaryOfRecord;
            }
            set {
                // Each change refreshes the view, so RodeosFilter runs again with the new switch.
                this._filterOnlySecretaryOfRecord = value;
                this.NotifyOfPropertyChange("FilterOnlySecretaryOfRecord");
                this.RodeosView.Refresh();
                this.NotifyOfPropertyChange("RodeosView");
            }
        }
        public bool IsSelected {
            get {
                return this.SelectedRodeo != null;
            }
        }
        public bool RodeoComplete {
            get {
                return this._rodeoComplete;
            }
            set {
                this._rodeoComplete = value;
                this.NotifyOfPropertyChange("RodeoComplete");
            }
        }
        public bool InProgress {
            get {
                return this._inProgress;
            }
            set {
                // NotInProgress is also notified because it is derived from this flag and would
                // otherwise go stale in the view.
                this._inProgress = value;
                this.NotifyOfPropertyChange("InProgress");
                this.NotifyOfPropertyChange((System.Linq.Expressions.Expression<Func<bool>>)(() => this.NotInProgress));
            }
        }

        public bool NotInProgress {
            get {
                return !this.InProgress;
            }
        }
        public string SubTitle {
            get {
                return this.Operation() + " Rodeo";
            }
        }
        public string Heading {
            get {
                return this._heading;
            }
            set {
                this._heading = value;
                this.NotifyOfPropertyChange("Heading");
            }
        }
        public string Message {
            get {
                return this._message;
            }
            set {
                this._message = value;
                this.NotifyOfPropertyChange("Message");
            }
        }

        public string MessageTextStyle {
            get {
                return _messageTextStyle;
            }
            set {
                _messageTextStyle = value;
                this.NotifyOfPropertyChange("MessageTextStyle");
                this.NotifyOfPropertyChange("DisplayErrorCopyBtn");
            }
        }

        /// <summary>
        /// True for the "StandardDanger" and "ErrorBoxDanger" styles set on errors, and false for
        /// "LightGrayTextBlock". The MessageTextStyle setter notifies it.
        /// </summary>
        public bool DisplayErrorCopyBtn {
            get {
                return !string.IsNullOrEmpty(_messageTextStyle) && _messageTextStyle.Contains("Danger");
            }
        }

        public string DownloadButtonText {
            get {
                return this.Operation();
            }
        }
        public bool DownloadOptionsVisible {
            get {
                return !this.RestoreMode;
            }
        }

        /// <summary>
        /// True only in download mode, for a selected rodeo that already exists locally.
        /// </summary>
        public bool DownloadOptionsEnabled {
            get {
                return !this.RestoreMode && this.SelectedRodeo != null && this.SelectedRodeo.ExistsLocally;
            }
        }

        /// <summary>
        /// Adds to DownloadOptionsEnabled the need for a main choice other than All. Example: a
        /// local rodeo in download mode with Partial Download chosen gives true; switching back to
        /// All gives false.
        /// </summary>
        public bool PartialDownloadOptionsEnabled {
            get {
                return !this.RestoreMode && this.DownloadOptionsEnabled && this.SelectedMainDownloadType != null && this.SelectedMainDownloadType.SelectionItem != Common.Enum.DownloadType.All && this.SelectedRodeo != null && this.SelectedRodeo.ExistsLocally;
            }
        }

        public ObservableCollection<Models.DownloadTypeModel> DownloadTypes {
            get {

                // Creates the collection if needed and fills it on first read when it is empty, so
                // this never returns null.
                if (this._downloadTypes == null) {
                    this._downloadTypes = new ObservableCollection<Models.DownloadTypeModel>();
                }

                if (this._downloadTypes.Count == 0) {
                    GetDownloadTypes(false);
                }

                return this._downloadTypes;
            }
        }

        public ObservableCollection<Models.DownloadTypeModel> MainDownloadTypes {
            get {
                // Same lazy pattern as DownloadTypes, applied to the All and Partial Download
                // pair.
                if (this._mainDownloadTypes == null) {
                    this._mainDownloadTypes = new ObservableCollection<Models.DownloadTypeModel>();
                }
                if (this._mainDownloadTypes.Count == 0) {
                    GetDownloadTypes(true);
                }
                return this._mainDownloadTypes;
            }
        }

        public Models.DownloadTypeModel SelectedMainDownloadType {
            get {
                return this._selectedMainDownloadType;
            }
            set {
                // PartialDownloadOptionsEnabled is notified too, since that flag reads this
                // choice.
                this._selectedMainDownloadType = value;
                this.NotifyOfPropertyChange("SelectedMainDownloadType");
                this.NotifyOfPropertyChange("PartialDownloadOptionsEnabled");
            }
        }

        public IPayoffCalculationService PayoffCalculationService {
            get { return _payoffCalculationService; }
            set { _payoffCalculationService = value; }
        }

        public string ErrorBoxStyle {
            get { return _errorBoxStyle; }
            set { _errorBoxStyle = value;
                NotifyOfPropertyChange("ErrorBoxStyle");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the rodeo seasons
        /// </summary>
        /// <returns>Bool.  Did it</returns>
        public async Task<bool> LoadInit(bool onLoad) {
            
            // Cleared first so that a repeated activation does not add a second copy of each
            // season.
            this.RodeoSeasons.Clear();

            var seasons = await this.RodeoService.GetRodeoSeasons();

            if (seasons.Any()) {

                seasons.ForEach(r => {
                    this.RodeoSeasons.Add(new Models.SelectionModelBase<int>() { DisplayText = r.SeasonYear.ToString(), SelectionItem = r.RodeoSeasonId, IsEnabled = true, IsSelected = false });
                });
            }
            else {
                // With no seasons the list stays empty and no season is selected, so no rodeo list
                // is loaded; true is still returned.
                return true;
            }

            // Picks the season whose start and end dates both enclose the current local time,
            // inclusive. Example: with one season that ended last year and one running through
            // this year, the latter wins. If no season encloses now, the last one returned by the
            // service is used.
            var currentSeason = seasons.Where(s => s.StartDate <= DateTime.Now && s.EndDate >= DateTime.Now).FirstOrDefault();

            if (currentSeason == null) {
                currentSeason = seasons.LastOrDefault();
            }

            // Setting SelectedRodeoSeason through the property starts the rodeo list load for that
            // season.
            this.SelectedRodeoSeason = RodeoSeasons.Where(c => c.SelectionItem == currentSeason.RodeoSeasonId).FirstOrDefault();

            return true;
        }

        #endregion

        #region Private Methods

        private void SetTitle() {
            // Reads RestoreMode at the time of the call; it is called again after a successful
            // download or restore.
            this.Title = this.Operation() + " Rodeo";
        }

        /// <summary>
        /// Continuation of a list load that is not awaited: a failure or cancellation clears the
        /// busy state and shows a message.
        /// </summary>
        private void ShowRodeoListLoadFailure(Task callback) {
            if (callback.IsFaulted || callback.IsCanceled) {
                this.InProgress = false;
                this.MessageTextStyle = "StandardDanger";
                this.Heading = string.Format("Error getting {0} List", (object)this.Operation());
                // For a fault, the innermost exception is shown, since Task.Exception wraps the
                // failure in an AggregateException.
                this.Message = callback.IsFaulted
                    ? callback.Exception.GetInnermostException().Message
                    : string.Format("Retrieving List of Rodeos for {0} was cancelled.", (object)this.Operation().ToLower());
            }
        }

        public async Task UpdateRodeosData(bool refreshRodeosView) {
            // Clears the list, shows a loading message and sets InProgress before calling the
            // service, so the old rodeos disappear while loading.
            if (this._cts == null || this._cts.IsCancellationRequested) {
                this._cts = new CancellationTokenSource();
            }

            this.MessageTextStyle = "LightGrayTextBlock";
            this.Heading = string.Format("Get {0} List", (object)this.Operation().ToLower());
            this.Message = string.Format("Retrieving List of Rodeos for {0}...", (object)this.Operation().ToLower());
            if (this.RodeosView != null) {
                this.Rodeos = new ObservableCollection<Rodeo>();
                this._rodeosView = null;
                this.NotifyOfPropertyChange("RodeosView");
            }
            this.RodeoComplete = false;
            this.InProgress = true;

            // An empty access token triggers one login refresh, and the token is checked again
            // below. If it is still empty, the user is told to log in again.
            if (string.IsNullOrEmpty(ApplicationState.CurrentUser.AccessToken)) {
                await this.SecurityService.RefreshLogin();
            }

            if (!string.IsNullOrEmpty(ApplicationState.CurrentUser.AccessToken)) {
                if (this.SelectedRodeoSeason == null) { return; }
                // The member number falls back to 0 when the user or the number is missing. The
                // shared token is passed along, so CancelDownload reaches this request.
                ServiceResponse<ICollection<Rodeo>> downloadList = await this.RodeoService.GetDownloadList((ApplicationState.CurrentUser == null ? 0 : ApplicationState.CurrentUser.MemberNumber ?? 0), !this.RestoreMode, this.SelectedRodeoSeason.SelectionItem, this._cts.Token);
                if (downloadList.Success && downloadList.Result != null) {
                    this.Rodeos = new ObservableCollection<Rodeo>((IEnumerable<Rodeo>)downloadList.Result);
                    // The view is dropped and rebuilt over the new collection so that its filter
                    // and selection hook apply to it. Example: 12 rodeos in download mode give "12
                    // Rodeos Available for Download".
                    this._rodeosView = null;
                    this.RodeosView.Refresh();
                    this.NotifyOfPropertyChange("RodeosView");
                    this.Heading = string.Format("Select a Rodeo to {0}", (object)this.Operation());
                    this.Message = string.Format("{0} Rodeos Available for {1}", (object)this.Rodeos.Count, (object)this.Operation());
                }
                else {
                    // An unsuccessful response shows its trimmed message as an error; a successful
                    // response with no result just leaves an empty list.
                    this.Rodeos = new ObservableCollection<Rodeo>();
                    if (!downloadList.Success) {
                        this.MessageTextStyle = "StandardDanger";
                        this.Heading = string.Format("Error getting {0} List", (object)this.Operation());
                        this.Message = StringUtil.SafeTrim(downloadList.Message);
                    }
                }
            }
            else {
                this.MessageTextStyle = "StandardDanger";
                this.Heading = string.Format("User needs a token.", (object)this.Operation());
                this.Message = "User needs to login again.  Use the logout option in the Rodeo menu above or exit Secretary System.";
            }

            this.InProgress = false;
            this.RodeoComplete = true;
        }

        public void GetDownloadProgress(Jalranor.SecretarySystem.Services.ProgressSummary summary) {
            // Prepends the step description, so the newest step is on top and the earlier text
            // follows below it.
            this.Message = summary.CurrentStepDescription + System.Environment.NewLine + this.Message;
        }

        public async Task DownloadRodeo() {
            // Without a network connection it returns at once and leaves all texts unchanged.
            if (!ApplicationState.IsNetworkConnected) { return; }

            this.MessageTextStyle = "LightGrayTextBlock";
            this.ErrorBoxStyle = "ErrorBoxBorderStyleInactive";

            if (this.InProgress) {
                // A second call while work runs only appends a wait notice.
                this.Message = this.Message + string.Format("\r\n{0} already in progress, please wait.", (object)this.Operation().ToLower());
            }
            else if (this.SelectedRodeo == null) {
                this.Heading = "Error!";
                this.Message = string.Format("Please select a valid rodeo to {0}.", (object)this.Operation().ToLower());
                this.MessageTextStyle = "ErrorBoxDanger";
                this.ErrorBoxStyle = "ErrorBoxBorderStyleActive";
            }
            else {
                // The overwrite question is asked only for a local rodeo whose main choice is the
                // All entry itself, compared by reference. A partial download of a local rodeo
                // goes ahead without asking, and answering no adds a warning and stops.
                if (this.SelectedRodeo.ExistsLocally &&
                    // if default option is selected, ask question
                    (this.SelectedMainDownloadType == this._mainDownloadTypes.Where(x => x.SelectionItem == DownloadType.All).FirstOrDefault()) &&
                    !this.AskYesNoQuestion("Download Rodeo", string.Format("{0} has already been downloaded. Overwrite previous download?", (object)this.SelectedRodeo.Name))) {
                    this.AddMessage(ViewModelBase.MessageType.Warning, "Download canceled", "");
                    return;
                }

                this.Message = "";
                // Trimming trailing 'e' turns "Restore" into "Restor", giving "Restoring Rodeo";
                // "Download" has no trailing 'e' and gives "Downloading Rodeo".
                this.Heading = string.Format("{0}ing Rodeo", (object)this.Operation().TrimEnd(new char[1]
                {
                    'e'
                }));
                this.InProgress = true;
                this.RodeoComplete = false;
                // Starts as success, so the outcome is failure only when the runner reports it or
                // an exception reaches the outer catch.
                DownloadRunnerResult result = new DownloadRunnerResult() { Success = true };
                if (this._cts == null || this._cts.IsCancellationRequested) {
                    this._cts = new CancellationTokenSource();
                }

                try {
                // Runs the work on a pool thread. The token goes to Task.Run, so a cancel before
                // the work starts makes this await throw into the catch below.
                await Task.Run((Func<Task>)(async () => {
                    // The start date is the stored download date for this rodeo, and downloaders
                    // is empty when the main choice is All.
                    var startDate = this.ApplicationSettingService.GetRodeoDownloadDate(this.SelectedRodeo.ZensavanRodeoId);
                    var downloaders = GetDownloaders();

                    // For a partial download that includes PartialStock, new stock contractor ids
                    // are fetched by RodeoId and posted under ZensavanRodeoId before the runner
                    // starts.
                    if (!this.RestoreMode && downloaders.Contains(DownloadType.PartialStock)) {
                        var stockContractorIds = await this.RodeoService.GetNewStockContractorIds(this.SelectedRodeo.RodeoId);
                        var mapIds = await RodeoService.PostStockContractorIds(this.SelectedRodeo.ZensavanRodeoId, stockContractorIds, ApplicationState.UserName);
                    }

                    // On an exception the rodeo is marked as not local and the exception is
                    // rethrown, so it propagates out of the await above, where it is caught and
                    // the download is reported as not successful.
                    try {
                        result = this.RestoreMode
                                ? await this.DownloadRunner.RunRestoreAsync(this.SelectedRodeo.ZensavanRodeoId)
                                : await this.DownloadRunner.RunAsync(this.SelectedRodeo.ZensavanRodeoId, startDate, downloaders);

                        // Set true as soon as the runner returns. The checks below set it back to
                        // false for an unsuccessful result, so it stays true only on success.
                        if(this.SelectedRodeo != null) {
                            this.SelectedRodeo.ExistsLocally = true;
                        }
                    }
                    catch (Exception ex) {
                        this.MessageTextStyle = "ErrorBoxDanger";
                        this.ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                        this.Message = ex.GetInnermostException().Message;

                        if (this.SelectedRodeo != null) {
                            this.SelectedRodeo.ExistsLocally = false;
                        }
                        throw;
                    }

                    if (!result.Success) {
                        // Warning and error results differ only in the border style:
                        // "WarningBoxBorderStyleActive" versus "ErrorBoxBorderStyleActive".
                        if (result.Warning) {
                            this.MessageTextStyle = "ErrorBoxDanger";
                            this.ErrorBoxStyle = "WarningBoxBorderStyleActive";
                            this.Message = result.ErrorMessage;

                            if (this.SelectedRodeo != null) {
                                this.SelectedRodeo.ExistsLocally = false;
                            }
                        }
                        else {
                            this.MessageTextStyle = "ErrorBoxDanger";
                            this.ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                            this.Message = result.ErrorMessage;

                            if (this.SelectedRodeo != null) {
                                this.SelectedRodeo.ExistsLocally = false;
                            }
                        }
                    }
                }), this._cts.Token);
                }
                catch (Exception ex) {
                    // Any exception, including cancellation, becomes a failed result, and its
                    // innermost message is shown.
                    result = new DownloadRunnerResult() { Success = false };
                    this.MessageTextStyle = "ErrorBoxDanger";
                    this.ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                    this.Message = ex.GetInnermostException().Message;
                }

                // Cleared on every path that got past the checks above, and before the success
                // work runs.
                this.InProgress = false;
                if (result.Success) {
                    this.RodeoComplete = true;

                    // A RodeoId of 0 skips saving the selection, loading the rodeo and the
                    // secretary prompt; the view refresh and title update still run.
                    if (result.RodeoId != 0) { 
                        var saveSettingResult = this.UserSettingService.SaveUserSetting(UserSettingType.SelectedRodeoID, result.RodeoId.ToString());
                        if (!saveSettingResult.Success) {
                            this.Message = "Could not select current rodeo.";
                        }

                        // The rodeo is read back and announced with RodeoChangedEvent. The check
                        // below reads ApplicationState.ActiveRodeo, so it comes after
                        // GetActiveRodeo is awaited.
                        var rodeo = await this.RodeoService.Get(result.RodeoId);
                        this.EventAggregator.Publish(new RodeoChangedEvent(rodeo));
                       await GetActiveRodeo();   

                        // Offered only when the user is not secretary of record, the active rodeo
                        // has no secretary member number above 0, and the current user is a
                        // secretary. The dialog defaults to No, and a failed update shows the
                        // service message.
                        if (ApplicationState.SecretaryOfRecord == false && ApplicationState.ActiveRodeo.SecretaryMemberNumber <= 0 && ApplicationState.CurrentUser.IsSecretary) {
                            if (MessageBox.Show("There is currently no Secretary of Record for this rodeo. \n Would you like to set yourself as the Secretary of Record?", "Secretary of Record", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                                var response = await this.RodeoService.SetSecretaryOfRecord(rodeo.ZensavanRodeoId, ApplicationState.MemberNumber ?? 0);
                                if(response.Success == false) {
                                    MessageBox.Show(response.Message, "Secretary of Record", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }    
                            }
                        }
                    }

                    this.RodeosView.Refresh();
                    this.SetTitle();
                }
                // Example: a successful restore shows "Restore Complete", and a failed download
                // shows "Download not successful".
                this.Heading = result.Success 
                    ? string.Format("{0} Complete", (object)this.Operation()) 
                    : string.Format("{0} not successful", (object)this.Operation());
            }
        }

        /// <summary>
        /// Returns an empty list when the main choice is All, whatever boxes are ticked; otherwise
        /// it adds one entry per ticked type. Example: Partial Download with two types ticked gives
        /// those two, each converted by round-tripping its name through Enum.TryParse.
        /// </summary>
        private List<DownloadType> GetDownloaders() {
            List<Common.Enum.DownloadType> dlTypes = new List<Common.Enum.DownloadType>();
            foreach (Models.DownloadTypeModel downloadType in this.DownloadTypes) {
                if (downloadType.IsSelected && (this.SelectedMainDownloadType == null || this.SelectedMainDownloadType.SelectionItem != DownloadType.All)) {
                    DownloadType result = DownloadType.PartialDownload;
                    Enum.TryParse<Common.Enum.DownloadType>(downloadType.SelectionItem.ToString(), out result);
                    dlTypes.Add(result);
                }
            }
            return dlTypes;
        }

        private IDownloadRunner DownloadRunner { get; set; }

        public void CancelDownload() {
            // Does nothing before a list load or a download has created a source. Otherwise it
            // appends a notice and cancels the shared token, the same one passed to
            // GetDownloadList and Task.Run.
            if (this._cts != null) {
                this.Message = this.Message + System.Environment.NewLine + string.Format("Attempting to cancel rodeo {0}.", (object)this.Operation().ToLower());
                this._cts.Cancel();
            }
        }

        public void CopyErrorBtn() {
            // Copies the whole Message, including any earlier lines appended or prepended to it.
            Clipboard.SetText(Message);
        }

        private void RedirectToContestantList() {
            this.GoHome();
        }

        public void Done() {
            // Leaves the screen through GoHome from the base class.
            this.RedirectToContestantList();
        }

        #endregion

        /// <summary>
        /// With getMain true, it rebuilds the two-entry main list and sets the selection's backing
        /// field to All without notifying. Otherwise it rebuilds the specific list from every
        /// DownloadType value except All, PartialDownload and the two withdrawal types. Each entry
        /// is enabled per RodeoService for the current rodeo, and none starts selected.
        /// </summary>
        private void GetDownloadTypes(bool getMain) {
            if (getMain) {

                _mainDownloadTypes.Clear();

                // The All entry starts selected, and DownloadRodeo compares against it to decide
                // whether to ask before overwriting.
                _mainDownloadTypes.Add(new Models.DownloadTypeModel {
                    SelectionItem = DownloadType.All,
                    IsEnabled = true,
                    DisplayText = GetEnumDescription(DownloadType.All),
                    IsSelected = true
                });
                _mainDownloadTypes.Add(new Models.DownloadTypeModel {
                    SelectionItem = Common.Enum.DownloadType.PartialDownload,
                    IsEnabled = true,
                    DisplayText = "Partial Download",
                    IsSelected = false
                });
                _selectedMainDownloadType = _mainDownloadTypes.Where(x => x.SelectionItem == DownloadType.All).FirstOrDefault();
            }
            else {
                _downloadTypes.Clear();
                foreach (DownloadType downloadType in Enum.GetValues(typeof(DownloadType))) {
                    if (downloadType != DownloadType.All &&
                        downloadType != DownloadType.PartialDownload &&
                        downloadType != DownloadType.DownloadWithdrawalsContestants &&
                        downloadType != DownloadType.DownloadWithdrawalsEntries
                    ) {
                        Models.DownloadTypeModel downloadTypeModel = new Models.DownloadTypeModel() {
                            SelectionItem = downloadType,
                            IsEnabled = this.RodeoService.GetDownloadTypeEnabled(downloadType, _selectedRodeo),
                            DisplayText = GetEnumDescription(downloadType),
                            IsSelected = false
                        };
                        _downloadTypes.Add(downloadTypeModel);
                    }
                }
                _selectedDownloadTypes = new ObservableCollection<Models.DownloadTypeModel>();
            }
        }
    }
}
