/*
 * Drives the screen that archives or uploads a rodeo to the score server. The Rodeos getter
 * reloads the list from the upload service, narrows it to the logged-in member's rodeos when
 * ShowMyRodeos is set, and resets the on-screen messages. RodeoUploadType picks the mode and sets
 * the Action word used in every heading and message. UploadRodeo runs a chain of checks that can
 * stop with an error, then hands the work to the upload runner, whose progress events feed
 * CountMessage and UploaderNumber. The style-name strings tell the view how to colour the result,
 * and DisplayErrorCopyBtn follows MessageTextStyle.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Upload;
using Jalranor.SecretarySystem.Services.Upload.Contracts;
using Jalranor.SecretarySystem.Services.Upload.Events;
using Jalranor.SecretarySystem.Services.WebApi;
using Settings = Jalranor.SecretarySystem.Client.Properties.Settings;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Subscribed to the event aggregator in the constructor, so a RodeoChangedEvent raised
    /// elsewhere moves the selection on this screen.
    /// </summary>
    public class RodeoUploadViewModel : ViewModelBase, IHandle<RodeoChangedEvent>
    {
        #region Fields

        private UploadType _rodeoUploadType = UploadType.Archive;
        /// <summary>
        /// These hold the full list from the last reload and the subset whose secretary member
        /// number matches ApplicationState.MemberNumber. Every read of Rodeos rebuilds both.
        /// </summary>
        private ObservableCollection<Rodeo> _allRodeos;
        private ObservableCollection<Rodeo> _myRodeos;
        private Rodeo _selectedRodeo;
        private bool _inProgress;
        private bool _showMyRodeos;
        private bool _archiveLogs;
        /// <summary>
        /// A new source is created each time UploadRodeo passes its checks. It stays null until
        /// then, so CancelUpload does nothing before the first run.
        /// </summary>
        private CancellationTokenSource _cts;
        private double _progress;
        private string _subTitle;
        private string _heading;
        private string _archiveMessage;
        private string _uploadMessage;
        private string _countMessage;
        private int _uploaderNumber;
        private string _action;
        private bool _success;
        private string _messageTextStyle;
        private string _largeMessageTextStyle;
        private string _errorBoxStyle;

        #endregion Fields

        #region Constructor

        public RodeoUploadViewModel(IRodeoUploadService rodeoUploadService, IUploadRunner uploadRunner, IRodeoService rodeoService, ISecurityService securityService)
        {
            _rodeoUploadService = rodeoUploadService;
            UploadRunner = uploadRunner;
            // Runner progress reaches this view model through UploadRunnerProgressChangedHandler.
            UploadRunner.UpProgressChanged += UploadRunnerProgressChangedHandler;

            RodeoService = rodeoService;
            SecurityService = securityService;

            EventAggregator.Subscribe(this);

            // The active rodeo may be null. In that case CanUpload stays false until something is
            // selected.
            SelectedRodeo = ApplicationState.ActiveRodeo;
        }

        #endregion Constructor

        #region Properties

        #region Main Properties

        private IRodeoUploadService _rodeoUploadService { get; set; }
        private IUploadRunner UploadRunner { get; }
        private IRodeoService RodeoService { get; }
        private ISecurityService SecurityService { get; }

        protected string ServiceUrl => "http://localhost:52939";

        public ObservableCollection<Rodeo> Rodeos
        {
            get
            {
                // Every read calls GetUploadList again. As a result, each change notification for
                // Rodeos (from the setter, ShowMyRodeos or Handle) reloads data and clears the
                // messages below.
                _allRodeos = new ObservableCollection<Rodeo>(_rodeoUploadService.GetUploadList());
                _myRodeos = new ObservableCollection<Rodeo>(_allRodeos.Where(r => r.SecretaryMemberNumber == ApplicationState.MemberNumber));

                var availableRodeos = _showMyRodeos ? _myRodeos : _allRodeos;

                // These lines return the view to its idle look: grey text, an inactive error box,
                // and empty upload and count messages.
                MessageTextStyle = "LightGrayTextBlock";
                LargeMessageTextStyle = "DarkGrayTextBlock";
                ErrorBoxStyle = "ErrorBoxBorderStyleInactive";
                Heading = $"Select Rodeo to {Action}";
                // For example, 3 available rodeos in Archive mode give "3 Rodeos Available for
                // Archive".
                ArchiveMessage = $"{availableRodeos.Count} Rodeos Available for {Action}";
                UploadMessage = string.Empty;
                CountMessage = string.Empty;
                UploaderNumber = 0;

                // The lookup is by RodeoId in the full list rather than the filtered one. The
                // reloaded instance replaces the old object, so the selector finds an item that is
                // actually in its source.
                var compareRodeo = _allRodeos.FirstOrDefault(r => r.RodeoId == SelectedRodeo?.RodeoId);
                if (compareRodeo != null)
                {
                    // attempt preserve the selection in collection, otherwise iSelector sets other value
                    SelectedRodeo = compareRodeo;
                }

                return availableRodeos;
            }
            set
            {
                // The member filter is rebuilt from the new list. The notification makes the view
                // read the getter, which reloads from the service.
                _allRodeos = value;
                _myRodeos = new ObservableCollection<Rodeo>(_allRodeos.Where(r => r.SecretaryMemberNumber == ApplicationState.MemberNumber));

                NotifyOfPropertyChange(() => Rodeos);
            }
        }

        public Rodeo SelectedRodeo
        {
            get => _selectedRodeo;
            set
            {
                _selectedRodeo = value;
                NotifyOfPropertyChange(() => SelectedRodeo);
                // CanUpload depends on the selection, so the view must re-evaluate it on every
                // change.
                NotifyOfPropertyChange(() => CanUpload);
            }
        }

        public UploadType RodeoUploadType
        {
            get => _rodeoUploadType;
            set
            {
                _rodeoUploadType = value;

                // Upload mode gives Action "Upload". Any other value gives "Archive".
                Title = _rodeoUploadType == UploadType.Upload ? "Upload Rodeo" : "Archive Rodeo";
                SubTitle = _rodeoUploadType == UploadType.Upload ? "Upload Rodeo" : "Archive Rodeo";
                Action = _rodeoUploadType == UploadType.Upload ? "Upload" : "Archive";

                NotifyOfPropertyChange(() => RodeoUploadType);
            }
        }

        /// <summary>
        /// The method runs in two phases. The checks phase rethrows unexpected exceptions to the
        /// caller. The transfer phase catches them and shows them in the error box. InProgress is
        /// true throughout, and each early return clears it.
        /// </summary>
        public async Task UploadRodeo()
        {
            InProgress = true;

            MessageTextStyle = "LightGrayTextBlock";
            ErrorBoxStyle = "ErrorBoxBorderStyleInactive";
            UploadMessage = "";

            // With nothing selected, the method shows the error in the heading and returns before
            // any service call.
            if (SelectedRodeo == null)
            {
                Heading = "Error!";
                ArchiveMessage = "Please selected a valid rodeo to upload.";

                InProgress = false;

                return;
            }

            var rodeoId = SelectedRodeo.RodeoId;
            var zensavanRodeoId = SelectedRodeo.ZensavanRodeoId;

            try
            {
                // The login is refreshed only when no access token is held, and before any of the
                // server calls below.
                if (string.IsNullOrEmpty(ApplicationState.CurrentUser.AccessToken))
                {
                    await SecurityService.RefreshLogin();
                }

                var isRodeoComplete = await RodeoService.IsRodeoComplete(rodeoId);

                // The freshly computed completion flag for this rodeo is stored.
                await RodeoService.SetRodeoComplete(rodeoId, isRodeoComplete);

                // need to check if it's a v3 rodeo
                var checkV3 = WebApiHelper.Get<UploadRequestResultModel>(
                    $"{ConfigurationManager.AppSettings["ScoreServiceUrl"]}/api/rodeo/checkUploadStatus/{SelectedRodeo.ZensavanRodeoId}"
                    , false);

                // A failure with no exception goes on to read Result; an exception is rethrown, and
                // because this is outside the upload try it reaches the caller rather than the error box.
                if (!checkV3.Success && checkV3.Exception != null)
                {
                    // Probably a connectivity issue
                    throw checkV3.Exception;
                }

                // Rodeos handled in V2 are refused outright. The error box is shown, but no dialog
                // or log entry is produced.
                if (!checkV3.Result.IsV3Rodeo)
                {
                    Heading = $"Rodeo {Action} Error!";
                    UploadMessage = "You cannot Upload or Archive a rodeo which has been Uploaded or Archived in V2.";
                    LargeMessageTextStyle = "LargeDanger";
                    MessageTextStyle = "ErrorBoxDanger";
                    ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                    InProgress = false;

                    return;
                }

                // A locked rodeo stops both upload and archive. The warning is logged against the
                // server rodeo id and shown in a copyable dialog.
                if (checkV3.Result.IsUploadLocked)
                {
                    Heading = $"Rodeo {Action} Error!";
                    UploadMessage = "This rodeo cannot be uploaded.  It has been locked by JALRANOR Member Records.";
                    LargeMessageTextStyle = "LargeDanger";
                    MessageTextStyle = "ErrorBoxDanger";
                    ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                    InProgress = false;

                    LoggerService.Instance.Warn(UploadMessage, zensavanRodeoId);
                    ShowMessage($"Rodeo {Action} Error!", UploadMessage, true, 550, 50, DialogButtonType.Copy);

                    return;
                }

                // only do Complete check for uploads, irrelevant for archives
                if (RodeoUploadType == UploadType.Upload)
                {
                    // A non-empty text means the rodeo is not complete enough to upload. That text
                    // becomes the error shown.
                    var completeText = RodeoService.GetRodeoCompleteText(rodeoId);

                    if (!string.IsNullOrEmpty(completeText))
                    {
                        UploadMessage = completeText;
                        MessageTextStyle = "ErrorBoxDanger";
                        ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                        InProgress = false;

                        LoggerService.Instance.Warn(UploadMessage, zensavanRodeoId);
                        ShowMessage($"Rodeo {Action} Error!", UploadMessage, true, 550, 150, DialogButtonType.Copy);

                        return;
                    }
                }

                // Verify that entered stock has a contractor assigned
                var check = RodeoService.CheckStockAssignment(rodeoId);

                // The message lists each offending event's code, each preceded by a space. Unlike
                // the other stops, this path does not change the message or box styles.
                if (!check.StockComplete)
                {
                    UploadMessage = "The following events have stock without a contractor assigned:";

                    foreach (var ev in check.Events)
                    {
                        UploadMessage += $" {LegacyUtil.GetEventCode(ev)}";
                    }

                    InProgress = false;

                    LoggerService.Instance.Warn(UploadMessage, zensavanRodeoId);
                    ShowMessage($"Rodeo {Action} Error!", UploadMessage, true, 550, 150, DialogButtonType.Copy);

                    return;
                }
            }
            catch
            {
                // Clearing InProgress before rethrowing leaves the screen usable after a failed
                // check.
                InProgress = false;
                throw;
            }

            // The token from this source is passed only to SetUploadComplete below.
            _cts = new CancellationTokenSource();

            Heading = $"{Action} Rodeo...";
            ArchiveMessage = $"Attempting to {Action} rodeo '{SelectedRodeo.Name}' to server.";
            LargeMessageTextStyle = "DarkGrayTextBlock";

            try
            {
                var res = new ServiceResponse { Success = true };

                // Leftover progress text from a previous run is cleared before the runner reports
                // new steps.
                CountMessage = string.Empty;
                UploaderNumber = 0;

                // rodeo start upload logging    
                await _rodeoUploadService.UploadLogMessage(zensavanRodeoId, $"{RodeoUploadType} started", false);

                // If doing an upload, skip the archive if there was one in the past 5 minutes
                var skipArchive = false;

                if (RodeoUploadType == UploadType.Upload)
                {
                    var checkArchiveResult = await RodeoService.GetArchiveUploadTimes(zensavanRodeoId);

                    // For example, an archive at 10:00 checked at 10:04 gives 10:05 >= 10:04, so
                    // the archive is skipped. At 10:06 the runner runs again.
                    skipArchive = checkArchiveResult != null &&
                                  checkArchiveResult.Result.ArchivedDate != null &&
                                  checkArchiveResult.Result.ArchivedDate.Value.AddMinutes(5) >= DateTime.Now;
                }

                if (skipArchive)
                {
                    LoggerService.Instance.Audit("Previous archive was within the 5 minute window so no new archive will happen.");
                    // A skipped archive still posts an ArchiveEnd entry to the server log, and the
                    // runner is not called at all.
                    await new LogWebApiClient().PostSecSysLog(zensavanRodeoId, SecSysTaskType.ArchiveEnd, ApplicationState.CurrentUser.UserName);
                }
                else
                {
                    // The runner's progress events update the count display while it runs.
                    await UploadRunner.RunAsync(rodeoId, RodeoUploadType);
                }

                // Only uploads have a second step. For archives, res keeps its initial Success =
                // true, so finishing the runner without an exception counts as success.
                if (RodeoUploadType == UploadType.Upload)
                {
                    if (!skipArchive)
                    {
                        ArchiveMessage += $"\nRodeo '{SelectedRodeo.Name}' successfully Archived to server.";
                        LoggerService.Instance.Audit(ArchiveMessage);
                        await _rodeoUploadService.UploadLogMessage(zensavanRodeoId, "Archive completed", true);
                    }

                    // The server is told the upload finished. A failed response is logged with its
                    // message and then handled as a failure below.
                    res = await _rodeoUploadService.SetUploadComplete(zensavanRodeoId, "Upload V3 Rodeo Complete", _cts.Token);

                    if (!res.Success)
                    {
                        await _rodeoUploadService.UploadLogMessage(zensavanRodeoId, res.Message, false);
                    }
                }

                if (res.Success)
                {
                    Success = true;
                    Heading = $"Rodeo {Action} Successfully!";
                    // TrimEnd('e') builds the past tense: "Archive" becomes "Archived" and
                    // "Upload" becomes "Uploaded".
                    UploadMessage += $"\nRodeo '{SelectedRodeo.Name}' successfully {Action.TrimEnd('e')}ed to server.";
                    MessageTextStyle = "ErrorBoxSuccess";

                    LoggerService.Instance.Audit(ArchiveMessage);

                    // rodeo success upload logging
                    await _rodeoUploadService.UploadLogMessage(zensavanRodeoId, $"{RodeoUploadType} completed", true);

                    // The status bar reads the new archive and upload times.
                    EventAggregator.Publish(new RefreshStatusBarEvent(Heading));
                }
                else
                {
                    Success = false;
                    Heading = $"Rodeo {Action} Failed: " + res.Message;
                    // The server's message is appended to both the heading and the upload message.
                    UploadMessage += $"\nRodeo '{SelectedRodeo.Name}' unsuccessfully {Action.TrimEnd('e')}ed to server." + res.Message;

                    LoggerService.Instance.Audit(ArchiveMessage);

                    // rodeo fail upload logging
                    await _rodeoUploadService.UploadLogMessage(zensavanRodeoId, $"{RodeoUploadType} completed unsuccessfully", false);
                }
            }
            catch (Exception ex)
            {
                // For uploads, the innermost exception message is logged to the server and
                // appended to UploadMessage. For archives, it goes to ArchiveMessage instead.
                if (RodeoUploadType == UploadType.Upload)
                {
                    var msg = @"Upload Rodeo Incomplete: " + ex.GetInnermostException().Message;
                    await _rodeoUploadService.UploadLogMessage(zensavanRodeoId, msg, false);
                    UploadMessage += $"\n{ex.GetInnermostException().Message}";
                }
                else
                {
                    ArchiveMessage += $"\n{ex.GetInnermostException().Message}";
                }

                Console.WriteLine(ex);

                Success = false;
                MessageTextStyle = "ErrorBoxDanger";
                ErrorBoxStyle = "ErrorBoxBorderStyleActive";
                Heading = $"Rodeo {Action} Error!";

                LoggerService.Instance.Error(ex);
            }

            try
            {
                // The AP format call is started on the thread pool and not awaited, so UploadRodeo
                // finishes without waiting for it, whether the transfer succeeded or failed.
                Task.Run(async () => { await RodeoService.CallAPFormat(zensavanRodeoId); });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                LoggerService.Instance.Error(ex);
            }

            // Resetting ArchiveLogs here also clears ApplicationState.UploadLogs through its
            // setter.
            InProgress = false;
            ArchiveLogs = false;
        }

        public void CopyErrorBtn()
        {
            // This copies ArchiveMessage, not UploadMessage.
            Clipboard.SetText(ArchiveMessage);
        }

        /// <summary>
        /// The method appends a note to the screen and signals the token. Only work that observes
        /// the token can stop early.
        /// </summary>
        public void CancelUpload()
        {
            if (_cts != null)
            {
                UploadMessage += Environment.NewLine + "Attempting to cancel rodeo sync.";
                _cts.Cancel();
            }
        }

        public void Done()
        {
            GoHome();
        }

        #endregion Main Properties

        #region V3DebugService

        /// <summary>
        /// This is read from the runner each time it is evaluated. The progress handler raises its
        /// notification so the view refreshes it.
        /// </summary>
        public int UploaderCount => UploadRunner.UploaderCount();

        public bool InProgress
        {
            get => _inProgress;
            set
            {
                _inProgress = value;
                NotifyOfPropertyChange(() => InProgress);
                NotifyOfPropertyChange(() => NotInProgress);
            }
        }

        public bool NotInProgress => !_inProgress;

        public bool ShowMyRodeos
        {
            get => _showMyRodeos;
            set
            {
                _showMyRodeos = value;
                NotifyOfPropertyChange(() => ShowMyRodeos);
                // Toggling the filter makes the view re-read Rodeos, which reloads the list and
                // resets the messages.
                NotifyOfPropertyChange(() => Rodeos);
            }
        }

        public bool ArchiveLogs
        {
            get => _archiveLogs;
            set
            {
                _archiveLogs = value;
                NotifyOfPropertyChange(() => ArchiveLogs);
                // The choice is mirrored into application-wide state where other code can read it.
                ApplicationState.UploadLogs = value;
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                _subTitle = value;
                NotifyOfPropertyChange(() => SubTitle);
            }
        }

        public string Heading
        {
            get => _heading;
            set
            {
                _heading = value;
                NotifyOfPropertyChange(() => Heading);
            }
        }

        public string ArchiveMessage
        {
            get => _archiveMessage;
            set
            {
                _archiveMessage = value;
                NotifyOfPropertyChange(() => ArchiveMessage);
            }
        }

        public string UploadMessage
        {
            get => _uploadMessage;
            set
            {
                _uploadMessage = value;
                NotifyOfPropertyChange(() => UploadMessage);
            }
        }

        public string CountMessage
        {
            get => _countMessage;
            set
            {
                _countMessage = value;
                NotifyOfPropertyChange(() => CountMessage);
            }
        }

        public int UploaderNumber
        {
            get => _uploaderNumber;
            set
            {
                _uploaderNumber = value;
                NotifyOfPropertyChange(() => UploaderNumber);
            }
        }

        public string Action
        {
            get => _action;
            set
            {
                _action = value;
                NotifyOfPropertyChange(() => Action);
            }
        }

        public bool CanUpload
        {
            get
            {
                // All of these must hold: uploads are allowed by the setting, a user is logged in,
                // and a rodeo is selected. In addition, the user must be admin, secretary or
                // staff, or be the selected rodeo's secretary of record.
                var allowUpload = Settings.Default.AllowUpload &&
                       ApplicationState.CurrentUser != null &&
                       SelectedRodeo != null &&
                       (ApplicationState.CurrentUser.IsAdmin ||
                        ApplicationState.CurrentUser.IsSecretary ||
                        ApplicationState.CurrentUser.IsStaff ||
                        SelectedRodeo.UserIsSecretaryOfRecord);

                return allowUpload;
            }
        }

        public bool Success
        {
            get => _success;
            set
            {
                _success = value;
                NotifyOfPropertyChange(() => Success);
            }
        }

        public string MessageTextStyle
        {
            get => _messageTextStyle;
            set
            {
                _messageTextStyle = value;
                NotifyOfPropertyChange(() => MessageTextStyle);
                // The copy button's visibility depends on this style, so it is re-notified with
                // it.
                NotifyOfPropertyChange(() => DisplayErrorCopyBtn);
            }
        }

        public string LargeMessageTextStyle
        {
            get => _largeMessageTextStyle;
            set
            {
                _largeMessageTextStyle = value;
                NotifyOfPropertyChange(() => LargeMessageTextStyle);
            }
        }

        public string ErrorBoxStyle
        {
            get => _errorBoxStyle;
            set
            {
                _errorBoxStyle = value;
                NotifyOfPropertyChange(() => ErrorBoxStyle);
            }
        }

        /// <summary>
        /// This is true for the "ErrorBoxDanger" style and false for "ErrorBoxSuccess" or
        /// "LightGrayTextBlock".
        /// </summary>
        public bool DisplayErrorCopyBtn => !string.IsNullOrEmpty(_messageTextStyle) && _messageTextStyle.Contains("Danger");

        #endregion V3DebugService

        #endregion Properties

        #region Event Handler

        private void UploadRunnerProgressChangedHandler(object sender, UpProgressEventArgs e)
        {
            // The runner reports a text and the current step number. These feed the count display
            // beside UploaderCount.
            CountMessage = e.Message;
            UploaderNumber = e.CurrentStep;
            NotifyOfPropertyChange(() => UploaderCount);
        }

        #endregion Event Handler

        #region Message Handlers

        public void Handle(RodeoChangedEvent message)
        {
            // Reading Rodeos reloads the list and resets the messages. The selection changes only
            // if the changed rodeo is in the currently shown, possibly filtered, list.
            var rodeo = Rodeos.FirstOrDefault(r => r.RodeoId == message.Payload.RodeoId);

            if (rodeo != null)
            {
                SelectedRodeo = rodeo;
            }
        }

        #endregion Message Handlers
    }
}
