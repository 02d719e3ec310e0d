/*
 * Holds the state and commands for a screen that lists a rodeo's turnouts, trades and moves: the
 * injected services, the progress and message text bound to the view, and the type and status
 * filters applied through a WPF collection view. UpdateTurnoutAndTradesData resets the screen for
 * the active rodeo and reads the last viewed and processed dates from settings. It then starts
 * DownloadTurnouts without awaiting it, while the public download and apply actions hand off to
 * DownloadTurnouts and ApplySelectedList. One cancellation token source is kept between runs and
 * replaced once cancelled. Helpers map a row to the service model, set its status from its log
 * entry and build the lines shown after processing.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using Caliburn.Micro;
using FontAwesome.WPF;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Services.Download;
using Jalranor.SecretarySystem.Services.Download.Events;
using Jalranor.Common.Logging.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Turnouts and Trades List View View Model.
    /// </summary>
    public partial class TurnoutsAndTradesListViewModel : ViewModelBase
    {
        #region PROPERTIES AND FIELDS

        #region Services

        /// <summary>
        /// Each service is set once in the constructor from the injected instance and never
        /// reassigned.
        /// </summary>
        private IEventService EventService { get; }
        private IContestantService ContestantService { get; }
        private IContestantEventService ContestantEventService { get; }
        private ICompetitionEventService CompetitionEventService { get; }
        private IEventEntryService EventEntryService { get; }
        private ITeamService TeamService { get; }
        private IRideResultService RideResultService { get; }
        private ITurnoutsAndTradesService TurnoutsAndTradesService { get; }
        private IApplicationSettingService ApplicationSettingService { get; }
        private IDownloadRunner DownloadRunner { get; }

        #endregion

        #region STYLING PROPERTIES AND FIELDS

        /// <summary>
        /// CancelUpload cancels this source, and UpdateTurnoutAndTradesData replaces it when it is
        /// null or already cancelled, so a run started there never begins with a cancelled token.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private ObservableCollection<ListTurnoutTradeDisplayModel> _turnoutsAndTrades;
        /// <summary>
        /// Built on first read of TurnoutsAndTradesView; RefreshView re-runs its filter, and stays
        /// a no-op while this is still null.
        /// </summary>
        private ICollectionView _turnoutsAndTradesView;
        private bool _inProgress;
        private bool _saveInProgress;
        private bool _downloadComplete;
        private bool _hasResults;
        private bool _hasListItems;
        private string _heading;
        private string _message;
        private string _detailedResults;
        private Rodeo _selectedRodeo;
        /// <summary>
        /// All three types and the All status start checked, so the first filtered view shows every
        /// row.
        /// </summary>
        private bool _showTurnouts = true;
        private bool _showTrades = true;
        private bool _showMoves = true;
        private bool _showAllChecked = true;
        private bool _showNewChecked;
        private bool _showUnprocessedChecked;
        private bool _showProcessedChecked;
        private bool _showErrorsChecked;

        public string Heading
        {
            get => _heading;
            set
            {
                _heading = value;
                NotifyOfPropertyChange(() => Heading);
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public string DetailedResults
        {
            get => _detailedResults;
            set
            {
                _detailedResults = value;
                NotifyOfPropertyChange(() => DetailedResults);
            }
        }

        /// <summary>
        /// NotInProgress and HasResults are also raised because both are computed from this flag;
        /// without that, bound controls would keep stale values.
        /// </summary>
        public bool InProgress
        {
            get => _inProgress;
            set
            {
                _inProgress = value;
                NotifyOfPropertyChange(() => InProgress);
                NotifyOfPropertyChange(() => NotInProgress);
                NotifyOfPropertyChange(() => HasResults);
            }
        }

        /// <summary>
        /// Raises the same dependent properties as InProgress, since a save also hides results and
        /// disables actions.
        /// </summary>
        public bool SaveInProgress
        {
            get => _saveInProgress;
            set
            {
                _saveInProgress = value;
                NotifyOfPropertyChange(() => SaveInProgress);
                NotifyOfPropertyChange(() => NotInProgress);
                NotifyOfPropertyChange(() => HasResults);
            }
        }

        /// <summary>
        /// False while either a download or a save runs; for example, InProgress false and
        /// SaveInProgress true gives false.
        /// </summary>
        public bool NotInProgress => !InProgress && !SaveInProgress;

        public bool DownloadComplete
        {
            get => _downloadComplete;
            set
            {
                _downloadComplete = value;
                NotifyOfPropertyChange(() => DownloadComplete);
            }
        }

        /// <summary>
        /// Results read false while a download or save is running.
        /// </summary>
        public bool HasResults
        {
            get => NotInProgress && _hasResults;
            // Stores the raw flag only; the gated value becomes visible again when the InProgress
            // and SaveInProgress setters raise HasResults after both clear.
            set
            {
                _hasResults = value;
                NotifyOfPropertyChange(() => HasResults);
            }
        }

        public bool HasListItems
        {
            get => _hasListItems;
            set
            {
                _hasListItems = value;
                NotifyOfPropertyChange(() => HasListItems);
            }
        }

        public Rodeo SelectedRodeo
        {
            get => _selectedRodeo;
            set
            {
                // Like every setter here, this goes through the base NotifyOfPropertyChange, which
                // also sets IsDirty to true.
                _selectedRodeo = value;
                NotifyOfPropertyChange(() => SelectedRodeo);
            }
        }

        /// <summary>
        /// The ZENSAVAN id of the rodeo the list is downloaded for.
        /// </summary>
        public int LastDownloadedRodeoId { get; set; }

        /// <summary>
        /// When the list was last downloaded (viewed) and processed for this rodeo, local time;
        /// items from before then are marked as such.
        /// </summary>
        public DateTime LastTurnoutTradeDateViewed { get; set; }

        /// <summary>
        /// Read from settings and converted to local time in UpdateTurnoutAndTradesData; when no
        /// rodeo is selected it keeps its earlier value.
        /// </summary>
        public DateTime LastTurnoutTradeDateProcessed { get; set; }

        public ObservableCollection<ListTurnoutTradeDisplayModel> TurnoutsAndTrades
        {
            get => _turnoutsAndTrades;
            // Hooks each row present at assignment so that toggling its IsSelected raises
            // SelectedItemsText; a null list is stored without hooking anything.
            set
            {
                _turnoutsAndTrades = value;
                if (_turnoutsAndTrades != null)
                {
                    foreach (var item in _turnoutsAndTrades)
                    {
                        item.PropertyChanged += TurnoutOrTradePropertyChanged;
                    }
                }
                NotifyOfPropertyChange(() => TurnoutsAndTrades);
                // The count text depends on the new list, so it is raised along with the list
                // itself.
                NotifyOfPropertyChange(() => SelectedItemsText);
            }
        }

        /// <summary>
        /// The list as shown: filtered by type (turnouts, trades, moves) and by status. Made on
        /// first read from the current list; reset to null when the list is replaced.
        /// </summary>
        public ICollectionView TurnoutsAndTradesView
        {
            get
            {
                // Returns null until a list has been assigned. GetDefaultView gives the shared
                // default view of that collection instance, so the filter set here also applies to
                // any other binding made straight to the collection.
                if (_turnoutsAndTradesView == null && _turnoutsAndTrades != null)
                {
                    _turnoutsAndTradesView = CollectionViewSource.GetDefaultView(_turnoutsAndTrades);
                    _turnoutsAndTradesView.Filter = TurnoutsAndTradesFilter;
                }

                return _turnoutsAndTradesView;
            }
        }

        /// <summary>
        /// The rows marked selected.
        /// </summary>
        public IList SelectedItems => TurnoutsAndTrades?.Where(x => x.IsSelected).ToList() ?? new List<ListTurnoutTradeDisplayModel>();

        /// <summary>
        /// Re-enumerates the rows each time it is read, since SelectedItems is rebuilt on every
        /// access.
        /// </summary>
        public int SelectedCount => SelectedItems.Count;

        /// <summary>
        /// For example, 1 gives "1 item selected", while 0 or 3 give "0 items selected" and "3
        /// items selected".
        /// </summary>
        public string SelectedItemsText => $"{SelectedCount} item{(SelectedCount == 1 ? "" : "s")} selected";

        public bool ShowTurnouts
        {
            get => _showTurnouts;
            set
            {
                _showTurnouts = value;
                NotifyOfPropertyChange(() => ShowTurnouts);
                // Each type and status setter calls RefreshView so the filter is re-run at once on
                // every row.
                RefreshView();
            }
        }

        public bool ShowTrades
        {
            get => _showTrades;
            set
            {
                _showTrades = value;
                NotifyOfPropertyChange(() => ShowTrades);
                RefreshView();
            }
        }

        public bool ShowMoves
        {
            get => _showMoves;
            set
            {
                _showMoves = value;
                NotifyOfPropertyChange(() => ShowMoves);
                RefreshView();
            }
        }

        /// <summary>
        /// The status boxes are independent flags and not one choice; while this is true the filter
        /// shows every row of a shown type, whatever the other status boxes hold.
        /// </summary>
        public bool ShowAllChecked
        {
            get => _showAllChecked;
            set
            {
                _showAllChecked = value;
                NotifyOfPropertyChange(() => ShowAllChecked);
                RefreshView();
            }
        }

        public bool ShowNewChecked
        {
            get => _showNewChecked;
            set
            {
                _showNewChecked = value;
                NotifyOfPropertyChange(() => ShowNewChecked);
                RefreshView();
            }
        }

        public bool ShowUnprocessedChecked
        {
            get => _showUnprocessedChecked;
            set
            {
                _showUnprocessedChecked = value;
                NotifyOfPropertyChange(() => ShowUnprocessedChecked);
                RefreshView();
            }
        }

        public bool ShowProcessedChecked
        {
            get => _showProcessedChecked;
            set
            {
                _showProcessedChecked = value;
                NotifyOfPropertyChange(() => ShowProcessedChecked);
                RefreshView();
            }
        }

        public bool ShowErrorsChecked
        {
            get => _showErrorsChecked;
            set
            {
                _showErrorsChecked = value;
                NotifyOfPropertyChange(() => ShowErrorsChecked);
                RefreshView();
            }
        }

        #endregion
        #endregion

        public TurnoutsAndTradesListViewModel(IEventService eventService,
                                              IContestantService contestantService,
                                              IContestantEventService contestantEventService,
                                              ICompetitionEventService competitionEventService,
                                              IEventEntryService eventEntryService,
                                              ITeamService teamService,
                                              IRideResultService rideResultService,
                                              ITurnoutsAndTradesService turnoutsAndTradesService,
                                              IApplicationSettingService applicationSettingService,
                                              IDownloadRunner downloadRunner)
        {
            EventService = eventService;
            ContestantService = contestantService;
            ContestantEventService = contestantEventService;
            CompetitionEventService = competitionEventService;
            EventEntryService = eventEntryService;
            TeamService = teamService;
            RideResultService = rideResultService;
            TurnoutsAndTradesService = turnoutsAndTradesService;
            ApplicationSettingService = applicationSettingService;
            // The rodeo is taken before SetTitle. The Title setter in the base appends " - " and
            // the rodeo-based default title, and publishes a TitleChangedEvent unless the screen
            // is a dialog.
            SelectedRodeo = ApplicationState.ActiveRodeo;
            SetTitle();

            DownloadRunner = downloadRunner;
            // Each progress report from the runner replaces Message through the handler below.
            DownloadRunner.ProgressChanged += DownloadRunnerProgressChangedHandler;
        }

        private void DownloadRunnerProgressChangedHandler(object sender, ProgressEventArgs e)
        {
            // Replaces the whole text, so a note appended by CancelUpload or PrintList is
            // overwritten by the next progress report.
            Message = e.Message;
        }

        private void SetTitle()
        {
            Title = "Turnouts and Trades";
            Heading = "Retrieve Turnouts and Trades from Server";
            Message = "Click the button to retrieve the Turnouts and Trades from the server";
        }

        /// <summary>
        /// "Download" while downloading or idle, "Save" while the selection is being applied.
        /// </summary>
        private string Operation()
        {
            // "Save" only when a save runs with no download; when both flags are set, or neither
            // is set, the answer is "Download".
            if (!InProgress && SaveInProgress)
            {
                return "Save";
            }

            return "Download";
        }

        /// <summary>
        /// Resets the screen for the active rodeo, reads when its list was last viewed and
        /// processed, and downloads the list.
        /// </summary>
        public void UpdateTurnoutAndTradesData(bool refreshView)
        {
            // A fresh source is needed because a cancelled CancellationTokenSource stays
            // cancelled, and reusing it would end the new run at once.
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
            }

            // Clears the previous run's results and flags before the new download starts, so stale
            // results are not shown while it runs.
            SelectedRodeo = ApplicationState.ActiveRodeo;
            SetTitle();
            DetailedResults = string.Empty;
            DownloadComplete = false;
            HasResults = false;

            if (SelectedRodeo != null)
            {
                // ToLocalTime treats a value of Unspecified kind as UTC, so the stored setting is
                // assumed to be UTC or already marked with its kind.
                LastTurnoutTradeDateViewed = ApplicationSettingService.GetRodeoLastTurnoutTradeListDownload(SelectedRodeo.RodeoId).ToLocalTime();
                LastTurnoutTradeDateProcessed = ApplicationSettingService.GetRodeoLastTurnoutTradeListProcessDate(SelectedRodeo.RodeoId).ToLocalTime();
            }

            // Callers that have just replaced the filters or the list pass true so the view is
            // re-filtered before the download begins.
            if (refreshView)
            {
                RefreshView();
            }

            // Started without awaiting, so this method returns before the download finishes and
            // the empty continuation is discarded.
            DownloadTurnouts().ContinueWith(t => { });
        }

        public Task DownloadTurnoutsAndTrades()
        {
            // Unlike UpdateTurnoutAndTradesData, this returns the task so the caller can await it,
            // and it neither resets the screen nor replaces the token.
            return DownloadTurnouts();
        }

        public Task ApplySelectedTurnoutsAndTrades()
        {
            // Returns the apply task so the view action can await it.
            return ApplySelectedList();
        }

        /// <summary>
        /// Asks the running download to stop; a new token is made for the next run.
        /// </summary>
        public void CancelUpload()
        {
            // Acts only while a download is running; during a save alone nothing is cancelled.
            // Because InProgress is true here, Operation gives "Download" and the line reads
            // "Attempting to cancel the download."
            if (_cts != null && InProgress)
            {
                Message += $"{Environment.NewLine}Attempting to cancel the {Operation().ToLower()}.";
                // Cancel only signals the token; the run stops when the code that holds the token
                // checks it.
                _cts.Cancel();
            }
        }

        public void ShowMessages()
        {
            // Shown in a scrollable dialog of 750 by 520; empty or whitespace results show "No
            // Results to Show" instead.
            ShowMessage("Processing Results",
                string.IsNullOrWhiteSpace(DetailedResults) ? "No Results to Show" : StringUtil.SafeTrim(DetailedResults),
                true, 750, 520);
        }

        public void Done()
        {
            // GoHome goes through the base ChangeView, which may send the user to login or to
            // rodeo selection instead of the home list.
            GoHome();
        }

        /// <summary>
        /// Prints the rows as shown (filtered), one line each.
        /// </summary>
        public void PrintList()
        {
            // Printing is refused during a download or save because the rows may still be
            // changing.
            if (InProgress || SaveInProgress)
            {
                Message += $"{Environment.NewLine}{Operation()} in progress, please wait.";
                return;
            }

            // Enumerating the view yields only rows that pass the current filter, in view order; a
            // null view gives an empty list.
            var rows = TurnoutsAndTradesView?.Cast<ListTurnoutTradeDisplayModel>().ToList() ?? new List<ListTurnoutTradeDisplayModel>();
            if (!rows.Any())
            {
                Message = "There is nothing in the list to print.";
                return;
            }

            try
            {
                // A very large ColumnWidth keeps the FlowDocument to a single column across the
                // page instead of the default split into several columns.
                var document = new FlowDocument { ColumnWidth = 999999 };
                // A null SelectedRodeo leaves the name empty in the header rather than failing.
                document.Blocks.Add(new Paragraph(new Bold(new Run($"Turnouts and Trades - {SelectedRodeo?.Name} (printed {DateTime.Now:M/dd/yy hh:mm tt})"))));

                var table = new Table();
                // Star widths share the page width in proportion; they total 100, so for example
                // the Description column gets 40 percent.
                foreach (var width in new[] { 15, 8, 25, 40, 12 })
                {
                    table.Columns.Add(new TableColumn { Width = new GridLength(width, GridUnitType.Star) });
                }

                var group = new TableRowGroup();
                // The header row goes first and is bold; data rows follow in the same five-cell
                // order.
                group.Rows.Add(PrintRow(true, "Time", "Event", "Contestant", "Description", "Status"));
                foreach (var row in rows)
                {
                    // The description gains the second text in brackets only when that text is not
                    // empty; for example, Description "A" with PerfAndDescription2 "B" prints "A
                    // (B)".
                    group.Rows.Add(PrintRow(false, $"{row.Time:M/dd hh:mm tt}", row.EventDescription,
                        $"{row.MemberNumber} {row.MemberName}", row.PerfAndDescription2.Length > 0 ? $"{row.Description} ({row.PerfAndDescription2})" : row.Description, row.Status));
                }

                table.RowGroups.Add(group);
                document.Blocks.Add(table);

                var printDialog = new System.Windows.Controls.PrintDialog();
                // ShowDialog returns true only when the user confirms, so cancelling the dialog
                // prints nothing and shows no message.
                if (printDialog.ShowDialog() == true)
                {
                    // FlowDocument implements IDocumentPaginatorSource explicitly, so the cast is
                    // needed to reach its paginator.
                    printDialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, "Turnouts and Trades");
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or printing replaces the heading and message and is
                // logged with the active RodeoId.
                Heading = "Error!";
                Message = $"{ex.Message}\r\n{ex.InnerException?.Message ?? ""}";
                LoggerService.Instance.Log(LogLevel.Error, ex, $"Exception encountered printing the Turnouts and Trades list: {StringUtil.SafeTrim(ex.Message)}", rodeoId: RodeoId);
            }
        }

        /// <summary>
        /// Builds one row with one 11-point cell per argument; null cell values print as empty, and
        /// bold applies to every cell of the row.
        /// </summary>
        private static TableRow PrintRow(bool bold, params string[] cells)
        {
            var row = new TableRow();
            foreach (var cell in cells)
            {
                var paragraph = new Paragraph(new Run(cell ?? string.Empty)) { FontSize = 11 };
                if (bold)
                {
                    paragraph.FontWeight = FontWeights.Bold;
                }
                row.Cells.Add(new TableCell(paragraph));
            }
            return row;
        }

        private void TurnoutOrTradePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes affect the count text; other row property changes are
            // ignored here.
            if (e.PropertyName == nameof(ListTurnoutTradeDisplayModel.IsSelected))
            {
                NotifyOfPropertyChange(() => SelectedItemsText);
            }
        }

        private void RefreshView()
        {
            // Refresh re-runs the filter on every row; the property change then makes bindings
            // read the view again.
            _turnoutsAndTradesView?.Refresh();
            NotifyOfPropertyChange(() => TurnoutsAndTradesView);
        }

        /// <summary>
        /// A row is shown when its type is shown and All is checked or its status is checked.
        /// </summary>
        private bool TurnoutsAndTradesFilter(object sender)
        {
            // The filter assumes every item in the collection is a ListTurnoutTradeDisplayModel;
            // any other type would throw here.
            var item = (ListTurnoutTradeDisplayModel)sender;

            // The type check comes first. For example, with ShowTrades false a trade row is hidden
            // even when its status box is checked.
            if ((item.IsTurnout && !ShowTurnouts) || (item.IsTrade && !ShowTrades) || (item.IsMove && !ShowMoves))
            {
                return false;
            }

            // A row passes when any checked status matches. For example, with only
            // ShowErrorsChecked set, an error row shows and a new row without error is hidden.
            // Unprocessed means neither new nor processed.
            return ShowAllChecked
                   || (ShowNewChecked && item.IsNew)
                   || (ShowUnprocessedChecked && !item.IsNew && !item.IsProcessed)
                   || (ShowProcessedChecked && item.IsProcessed)
                   || (ShowErrorsChecked && item.IsError);
        }

        /// <summary>
        /// The service's model of a row: built from the downloaded item, with the row's members,
        /// teams, descriptions and log entry. The processed entry id list is the row's own, so
        /// what the service records there is read from the row.
        /// </summary>
        private TurnoutListServiceModel GetTurnoutListServiceModelFromDisplayModel(ListTurnoutTradeDisplayModel item)
        {
            TurnoutListServiceModel model;
            BaseListSubItemDisplayModel subItem;
            // The service model is built from whichever sub-item matches the row's type; any row
            // that is neither turnout nor trade is handled as a move.
            if (item.IsTurnout)
            {
                model = new TurnoutListServiceModel(item.TurnoutItem.Item);
                subItem = item.TurnoutItem;
            }
            else if (item.IsTrade)
            {
                model = new TurnoutListServiceModel(item.TradeItem.Item);
                subItem = item.TradeItem;
            }
            else
            {
                model = new TurnoutListServiceModel(item.MoveItem.Item);
                // Only moves carry related person models and contestant numbers into the service
                // model.
                model.RelatedPersonModels = item.MoveItem.RelatedPersonModels;
                model.RelatedPersonContestantNumbers = item.MoveItem.RelatedPersonContestantNumbers;
                subItem = item.MoveItem;
            }

            model.IsSelected = item.IsSelected;
            model.IsBeforeLastViewedFromServer = item.IsBeforeLastViewedFromServer;
            model.IsBeforeLastProcessDate = item.IsBeforeLastProcessDate;
            model.Status = item.Status;
            model.MemberNumber = item.MemberNumber;
            model.MemberName = item.MemberName;
            model.MemberContestantNumber = item.MemberContestantNumber;
            model.PartnerMemberNumber = item.PartnerMemberNumber;
            model.PartnerMemberName = item.PartnerMemberName;
            model.PartnerContestantNumber = item.PartnerContestantNumber;
            model.EventId = item.EventId;
            model.EventIdSortValue = item.EventIdSortValue;
            model.EventDescription = item.EventDescription;
            model.IsTeamAction = item.IsTeamAction;
            model.Description = item.Description;
            model.Description2 = item.Description2;
            model.PerfDescription = item.PerfDescription;
            model.OriginalPerfDescription = subItem.OriginalPerfDescription;
            model.TradePerfDescription = subItem.TradePerfDescription;
            // A missing team id or number is sent as 0 rather than null.
            model.TeamId = subItem.OriginalTeamId ?? 0;
            model.TradeTeamId = subItem.TradeTeamId ?? 0;
            model.TeamNumber = subItem.OriginalTeamNumber ?? 0;
            model.TradeTeamNumber = subItem.TradeTeamNumber ?? 0;
            // Fresh message lists are made on each call, so messages from an earlier run are not
            // carried into this one.
            model.ProcessedErrorMessages = new List<string>();
            model.ProcessedSummaryMessages = new List<string>();
            model.ProcessedLocalEventEntryIDs = item.ProcessedLocalEventEntryIDs;
            model.AssociatedLogEntry = item.AssociatedLogEntry;

            return model;
        }

        /// <summary>
        /// Sets the row's processed and error flags and its status text from its log entry.
        /// </summary>
        private void SetStatusFromLogEntry(ListTurnoutTradeDisplayModel item)
        {
            var logEntry = item.AssociatedLogEntry;
            // With no log entry the row is neither processed nor in error, so its status becomes
            // "New" or "Unprocessed".
            item.IsProcessed = logEntry?.IsProcessed ?? false;
            // A processed entry is never shown as an error. For example, IsError true with
            // IsProcessed true gives IsError false and the status "Processed".
            item.IsError = logEntry != null && logEntry.IsError && !logEntry.IsProcessed;
            // Precedence is Error, then Processed, then New, then Unprocessed.
            item.Status = item.IsError ? "Error"
                : item.IsProcessed ? "Processed"
                : item.IsNew ? "New"
                : "Unprocessed";
        }

        /// <summary>
        /// "Turnout", "Trade" or "Move", then event, member and description; null for no item.
        /// </summary>
        private string GetProcessingTurnoutOrTradeMessage(ListTurnoutTradeDisplayModel item)
        {
            if (item == null)
            {
                return null;
            }

            // Any row that is neither a turnout nor a trade is labelled "Move", matching how the
            // service model is built.
            var kind = item.IsTurnout ? "Turnout" : item.IsTrade ? "Trade" : "Move";
            // Produces a line in the form "Trade <event> #<number> <name>: <description>", with
            // the name and description trimmed.
            return $"{kind} {item.EventDescription} #{item.MemberNumber} {StringUtil.SafeTrim(item.MemberName)}: {StringUtil.SafeTrim(item.Description)}";
        }

        /// <summary>
        /// The summary and error lines of a processed row; with header, a first line naming the
        /// row and its outcome, and a blank line after.
        /// </summary>
        private List<string> GetProcessedMessages(ListTurnoutTradeDisplayModel item, bool withHeader = false)
        {
            var messages = new List<string>();
            if (withHeader)
            {
                // The outcome word comes from ProcessedSuccess, not from whether there are error
                // lines.
                messages.Add($"{(item.ProcessedSuccess ? "Success" : "Error")} - {GetProcessingTurnoutOrTradeMessage(item)}");
            }

            // Null message lists count as empty. For example, one summary and one error with
            // header gives four lines: the header, the summary, "Error: " plus the error text, and
            // a blank line.
            messages.AddRange(item.ProcessedSummaryMessages ?? new List<string>());
            messages.AddRange((item.ProcessedErrorMessages ?? new List<string>()).Select(x => $"Error: {x}"));

            if (withHeader)
            {
                // The trailing blank line separates this row's block from the next when several
                // rows' lines are joined.
                messages.Add(string.Empty);
            }

            return messages;
        }
    }
}
