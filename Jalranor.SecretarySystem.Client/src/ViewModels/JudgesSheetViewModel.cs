/*
 * Backs a WPF judges-sheet screen built on Caliburn.Micro. It shows the event entries for the
 * competition events picked in a shared selection view model, with entries of one team merged into
 * a single row, and a separate list of reride entries. A competition-changed event clears both
 * lists, sets the display flags from the payload, and then calls PopulateEntries followed by
 * PopulateRerides. Moving, dragging, randomizing or editing a position writes the new positions
 * through the entry service straight away. Rerides are written only for rows flagged Updated.
 * HasChanges drives an unsaved-data warning, which is published on property changes and cleared by
 * Save.
 */
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using DataGridCellEditEndingEventArgs = System.Windows.Controls.DataGridCellEditEndingEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using FocusManager = Jalranor.SecretarySystem.Client.Helpers.FocusManager;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Handles the competition-changed event to reload its grids, and serves as the GongSolutions
    /// drop target so rows can be dragged within the entries grid.
    /// </summary>
    public class JudgesSheetViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>, IDropTarget
    {
        private readonly IEventEntryService EventEntryService;
        private readonly IRerideService RerideService;
        private readonly IContestantEventService ContestantEventService;
        private readonly IRideResultService RideResultService;
        private readonly ICompetitionEventService CompetitionEventService;
        private ITeamService TeamService { get; set; }
        private readonly IEventService EventService;
        private readonly IStockService StockService;
        /// <summary>
        /// BeginningEdit sets this and HandleCompetitionKeyPress clears it after each Enter. It
        /// decides whether Enter keeps editing in the grid or moves focus to the position textbox.
        /// </summary>
        private bool InGridEdit;

        #region Bindings

        private RerideEntrySummary _selectedRREntry;
        private EventEntrySummary _selectedEntry;
        private bool _canMoveUp;
        private bool _canMoveDown;
        private bool _canMoveRRUp;
        private bool _canMoveRRDown;
        private bool _isTimedEvent;
        private string _rideColumnName;
        private string _tagColumnName;
        private bool _showRerides;
        private string _editTitle;
        private BindableCollection<EventEntrySummary> _entries;
        private bool _isLoading;
        private bool _isBackToBack;
        private int _entriesToCreate;
        private bool _useTagNumber;

        #endregion Bindings

        #region Constructor

        /// <summary>
        /// The selection view model comes from IoC, so it is shared with whatever else resolves it.
        /// LoadInit runs only when no rodeo event is selected yet, so an existing selection
        /// survives this screen being built.
        /// </summary>
        public JudgesSheetViewModel(
            IEventEntryService eventEntryService,
            IRerideService rerideService,
            IContestantEventService contestantEventService,
            IRideResultService rideResultService,
            ITeamService teamService,
            ICompetitionEventService competitionEventService,
            IEventService eventService,
            IStockService stockService)
        {
            Title = "Judges Sheet";
            EditTitle = "Contestant Position";

            EventEntryService = eventEntryService;
            RerideService = rerideService;
            ContestantEventService = contestantEventService;
            RideResultService = rideResultService;

            CompetitionEventService = competitionEventService;
            TeamService = teamService;
            EventService = eventService;
            StockService = stockService;

            Entries = new BindableCollection<EventEntrySummary>();
            RerideEntries = new BindableCollection<RerideEntrySummary>();
            SelectedEntry = null;

            // The screen subscribes here and again in OnActivate, and unsubscribes in
            // OnDeactivate.
            EventAggregator.Subscribe(this);

            EventCompetitionSelection =
                IoC.Get<EventCompetitionSelectionViewModel>();

            if (EventCompetitionSelection.SelectedRodeoEvent == null)
            {
                EventCompetitionSelection.LoadInit();
            }

            // With this hook, every property notification re-checks the unsaved-data warning,
            // including notifications raised while loading.
            PropertyChanged += JudgesSheetViewModel_PropertyChanged;

            SelectedRREntry = null;
            CanMoveRRUp = false;
            CanMoveRRDown = false;
        }

        /// <summary>
        /// Runs on any property change while the screen is active and HasChanges is true. It
        /// publishes a warning model and copies the same values into the base class's warn
        /// properties. HasChanges raises no notification itself, so after SaveRow sets it the
        /// warning only appears on the next property change.
        /// </summary>
        private void JudgesSheetViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsActive && HasChanges)
            {
                const string message = "You have unsaved data, changes will be lost, continue?";
                const string title = "Unsaved Data";
                const bool warn = true;
                var warnOnNavigationModel = new WarnOnNavigationModel
                {
                    Message = message,
                    Title = title,
                    WarnOnNavigation = warn
                };

                EventAggregator.Publish(new WarnOnNavigationEvent(warnOnNavigationModel));

                WarnOnNavigationMessage = message;
                WarnOnNavigationTitle = title;
                WarnOnNavigation = warn;
            }
        }
        public void BeginningEdit(DataGridBeginningEditEventArgs e)
        {
            InGridEdit = true;
        }

        #endregion Constructor

        #region  Page Events

        /// <summary>
        /// OnActivate calls this without awaiting it. IsTimedEvent keeps the value set by the last
        /// Handle call and is false before the first one.
        /// </summary>
        public async Task Loaded()
        {
            CanManageSections = false;

            // Tag numbers are used only when the active rodeo enables them and the event is not
            // timed.
            UseTagNumber = ActiveRodeo.UseTagNumber && !IsTimedEvent;
            await AddNote(UserSettingType.JudgesSheetNoteText, "Note: To edit position, select a contestant in the grid.", "");
        }

        #endregion Page Events

        #region Read Only Properties

        public BindableCollection<EventEntrySummary> Entries
        {
            get { return _entries; }
            set
            {
                _entries = value;
                NotifyOfPropertyChange("Entries");
            }
        }
        public BindableCollection<RerideEntrySummary> RerideEntries { get; set; }

        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get;
            set;
        }

        public IViewAware ParentScreen => this;

        public string SaveTooltip => "Save changes to Judges Sheet";

        /// <summary>
        /// True for a null or empty list. When PopulateEntries ends with this true, it fills
        /// EntriesToCreate.
        /// </summary>
        public bool HasNoEntries => Entries == null || Entries.Count == 0;

        public bool HasDuplicatePositions => false;

        public bool EditSectionVisible => SelectedEntry != null;

        public string EditTitle
        {
            get { return _editTitle; }
            set
            {
                _editTitle = value;
                NotifyOfPropertyChange("EditTitle");
            }
        }

        /// <summary>
        /// The setter recomputes the move buttons from the row's index in Entries. Null, or a row
        /// not in the list, disables both buttons.
        /// </summary>
        public EventEntrySummary SelectedEntry
        {
            get { return _selectedEntry; }
            set
            {
                _selectedEntry = value;
                NotifyOfPropertyChange("SelectedEntry");

                SetMoveUpDown();
            }
        }

        public RerideEntrySummary SelectedRREntry
        {
            get { return _selectedRREntry; }
            set
            {
                _selectedRREntry = value;
                NotifyOfPropertyChange("SelectedRREntry");

                SetMoveRRUpDown();
            }
        }

        public string RideColumnName
        {
            get { return _rideColumnName; }
            set
            {
                _rideColumnName = value;
                NotifyOfPropertyChange("RideColumnName");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange("IsLoading");
            }
        }

        /// <summary>
        /// A plain auto property with no notification. SaveRow sets it to true and Save sets it to
        /// false.
        /// </summary>
        public bool HasChanges { get; set; }

        public string TagColumnName
        {
            get { return _tagColumnName; }
            set
            {
                _tagColumnName = value;
                NotifyOfPropertyChange("TagColumnName");
            }
        }

        public bool IsBackToBack
        {
            get { return _isBackToBack; }
            set
            {
                _isBackToBack = value;
                NotifyOfPropertyChange("IsBackToBack");
            }
        }

        /// <summary>
        /// Needs at least one row. Once any row has a ride result, randomizing is disabled.
        /// </summary>
        public bool CanRandomize => Entries != null
                                 && Entries.Any() 
                                 && !Entries.Any(x => x.HasRideResult);

        #endregion Read Only Properties

        #region Bound Properties

        public bool CanMoveUp
        {
            get { return _canMoveUp; }
            set
            {
                _canMoveUp = value;
                NotifyOfPropertyChange("CanMoveUp");
            }
        }

        public bool CanMoveDown
        {
            get { return _canMoveDown; }
            set
            {
                _canMoveDown = value;
                NotifyOfPropertyChange("CanMoveDown");
            }
        }

        public bool CanMoveRRUp
        {
            get { return _canMoveRRUp; }
            set
            {
                _canMoveRRUp = value;
                NotifyOfPropertyChange("CanMoveRRUp");
            }
        }

        public bool CanMoveRRDown
        {
            get { return _canMoveRRDown; }
            set
            {
                _canMoveRRDown = value;
                NotifyOfPropertyChange("CanMoveRRDown");
            }
        }

        public bool CanRemove => SelectedEntry != null;

        public Type DataType => typeof(EventEntrySummary);

        /// <summary>
        /// Changes the column headers: a timed event shows "Tag" and "Extra", any other event shows
        /// "Brand" and "Reride". It also re-notifies IsBackToBack so bindings that depend on it
        /// refresh.
        /// </summary>
        public bool IsTimedEvent
        {
            get { return _isTimedEvent; }
            set
            {
                _isTimedEvent = value;
                TagColumnName = _isTimedEvent ? "Tag" : "Brand";
                RideColumnName = _isTimedEvent ? "Extra" : "Reride";
                NotifyOfPropertyChange("IsTimedEvent");
                NotifyOfPropertyChange(() => TagColumnName);
                NotifyOfPropertyChange(() => RideColumnName);
                NotifyOfPropertyChange(() => IsBackToBack);
            }
        }
        /// <summary>
        /// Returns null rather than an empty list when nothing is selected. That null goes straight
        /// to the service calls in PopulateEntries and CreateEntries.
        /// </summary>
        public List<int> SelectedCompetitionEventIds
        {
            get
            {
                var comps = EventCompetitionSelection.AllSelectedCompetitionEvents;
                return comps != null && comps.Any() ? comps.Select(x => x.CompetitionEventId).ToList() : null;
            }
        }

        #endregion Bound Properties
        #region Events

        public void Cancel()
        {
            SelectedEntry = null;
        }
        /// <summary>
        /// On Enter, moves the selection one row down unless it is already on the last row. It then
        /// either starts editing that row, if a grid edit had begun, or focuses CurrentPosition.
        /// Example: with 5 rows and index 2 selected, index 3 becomes selected; with index 4
        /// selected, the selection stays. A null selection gives IndexOf -1, so the first row is
        /// selected.
        /// </summary>
        public void HandleCompetitionKeyPress(object sender, KeyEventArgs keyArgs)
        {
            if (keyArgs == null)
            {
                return;
            }
            if ((keyArgs.Key == Key.Return || keyArgs.Key == Key.Return))
            {
                if (Entries.IndexOf(SelectedEntry) + 1 < Entries.Count())
                {
                    //move to next competitor position
                    SelectedEntry = Entries[Entries.IndexOf(SelectedEntry) + 1];
                }

                if (InGridEdit)
                {
                    //Start edit for current grid
                    SelectedEntry.IsEditing = true;
                }
                else
                {
                    //focus to positions textbox
                    FocusManager.SetFocus(this, "CurrentPosition");
                }
                // Cleared so the next Enter goes to the textbox unless BeginningEdit fires again.
                InGridEdit = false;
            }

            //Tab event is not captured here. A keydown event needs to be added to related textboxes
        }
        /// <summary>
        /// Selects the row whose position textbox received focus, taken from the textbox's
        /// DataContext.
        /// </summary>
        public async void HandlePositionFocus(object sender)
        {
            //Focus event on competitor position
            if (sender != null && (sender as TextBox).DataContext is EventEntrySummary)
            {
                SelectedEntry = (sender as TextBox).DataContext as EventEntrySummary;
            }
        }

        /// <summary>
        /// Saves the selected row's position as soon as its textbox loses focus. With nothing
        /// selected it does nothing.
        /// </summary>
        public async Task HandlePositionLostFocus(object sender)
        {
            if (SelectedEntry == null)
            {
                return;
            }
            await SaveRow(SelectedEntry);
        }
        public async Task HandleCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            //Use this approach instead of savebutton
            //Captures when user commits data back to grid collection (not the same as lost focus)
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }
            if (e.Row.Item is EventEntrySummary entry)
            {
                // CellEditEnding fires before WPF commits the edited value to the bound row.
                // Yielding to the dispatcher at Background priority lets the commit happen first,
                // so SaveRow reads the new CompetitionPosition.
                await Application.Current.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Background);
                await SaveRow(entry);
            }
        }
        /// <summary>
        /// Copies the row's typed position onto each grouped EventEntry and saves each one. Other
        /// rows are not renumbered, so two rows can share a position until Save or a reorder runs.
        /// </summary>
        private async Task SaveRow(EventEntrySummary entry)
        {
            //saves single row

            //saves position from row to data object
            if (entry == null || entry.EventEntries == null)
            {
                return;
            }
            
            foreach (var eventEntry in entry.EventEntries)
            {
                eventEntry.CompetitionPosition = entry.CompetitionPosition;
                await EventEntryService.UpdatePosition(eventEntry.EventEntryId, entry.CompetitionPosition);
            }

            HasChanges = true;
        }
        /// <summary>
        /// Sorts by section text and then by position, and renumbers the rows 1..n in that order.
        /// OrderBy is stable, so ties keep their current grid order. Example: positions 1, 3, 3
        /// become 1, 2, 3. Sections are compared as strings, so "10" sorts before "2".
        /// </summary>
        public async Task Save()
        {
            //Save all
            //place records in order by position
            var sortedEntries = Entries.OrderBy(x => x.SectionNumber).ThenBy(x => x.CompetitionPosition).ToList();
            // Numbering runs across all sections without restarting. Example: two rows in section
            // "1" and two in section "2" get 1, 2, 3, 4.
            for (var i = 0; i < sortedEntries.Count; i++)
            {
                var entry = sortedEntries[i];

                var newPos = i + 1;
                entry.CompetitionPosition = newPos;

                foreach (var eventEntry in entry.EventEntries)
                {
                    eventEntry.CompetitionPosition = newPos;
                    await EventEntryService.UpdatePosition(eventEntry.EventEntryId, newPos);
                }
            }

            // Clears the local warn state and publishes an empty warning, so navigation no longer
            // prompts.
            HasChanges = false;

            WarnOnNavigationMessage = "";
            WarnOnNavigationTitle = "";
            WarnOnNavigation = false;

            var warnOnNavigationModel = new WarnOnNavigationModel
            {
                Message = "",
                Title = "",
                WarnOnNavigation = false
            };

            EventAggregator.Publish(new WarnOnNavigationEvent(warnOnNavigationModel));

            //Refresh grid and keep horizontal scroll position
            Entries = new BindableCollection<EventEntrySummary>(sortedEntries);
            NotifyOfPropertyChange(() => Entries);
            // Refreshing the default view makes the grid re-read positions on the rebuilt
            // collection.
            CollectionViewSource.GetDefaultView(Entries).Refresh();

        }
        /// <summary>
        /// EditSectionVisible is computed from SelectedEntry, but the SelectedEntry setter does not
        /// notify it, so this raises the notification by hand.
        /// </summary>
        public void ShowDetails(object sender)
        {
            NotifyOfPropertyChange(() => EditSectionVisible);
        }
        /// <summary>
        /// Enter moves focus to the CurrentPosition box. Nothing happens while Entries is null.
        /// </summary>
        public void SetEditFocus(object sender, KeyEventArgs keyArgs)
        {
            if (Entries != null)
            {
                // if user hit enter key, focus to edit panel
                if (keyArgs.Key == Key.Return || keyArgs.Key == Key.Return)
                {
                    FocusManager.SetFocus(this, "CurrentPosition");
                }
            }
        }
        public bool ShowRerides
        {
            get { return _showRerides; }
            set
            {
                _showRerides = value;
                NotifyOfPropertyChange("ShowRerides");
            }
        }

        #endregion Events
        /// <summary>
        /// Filled from the competition flow when the grid loads empty. CreateEntries uses it as the
        /// number of blank entries to add.
        /// </summary>
        public int EntriesToCreate
        {
            get { return _entriesToCreate; }
            set
            {
                _entriesToCreate = value;
                NotifyOfPropertyChange("EntriesToCreate");
            }
        }

        public bool UseTagNumber
        {
            get { return _useTagNumber; }
            set
            {
                _useTagNumber = value;
                NotifyOfPropertyChange("UseTagNumber");
            }
        }

        public void Done()
        {
            GoHome();
        }

        /// <summary>
        /// Runs the report before switching views, so the report view opens with its data already
        /// generated.
        /// </summary>
        public async Task Print()
        {
            var viewModel = IoC.Get<ReportViewModel>();
            viewModel.ReportName = "JudgesSheetReport.rdlc";
            await viewModel.Run();

            ChangeView(viewModel);
        }

        /// <summary>
        /// Fisher–Yates shuffle followed by immediate persistence, then the user is asked whether
        /// to keep the result. Example with 3 rows: n=2 picks k in 0..2 and swaps it with index 2;
        /// n=1 picks k in 0..1 and swaps it with index 1.
        /// </summary>
        public async Task Randomize()
        {
            if (!CanRandomize)
            {
                return;
            }

            // Snapshot of the pre-shuffle order, kept for the undo path.
            var originalOrder = Entries.Select(x => new { x.ContestantNumber, x.CompetitionPosition }).ToList();
            var rand = new Random();
            var entriesList = Entries.ToList();
            var n = entriesList.Count;
            while (n > 1)
            {
                n--;
                var k = rand.Next(n + 1);
                var value = entriesList[k];
                entriesList[k] = entriesList[n];
                entriesList[n] = value;
            }

            // The list is refilled in place, so bindings keep the same collection instance.
            Entries.Clear();
            foreach (var entry in entriesList)
            {
                Entries.Add(entry);
            }
            // ReorderEntries has already written the shuffled positions to the service before the
            // question is asked. The undo path therefore has to write again.
            await ReorderEntries();

            //Wait for user to ok changes or to undo them
            if (!AskYesNoQuestion("Randomization Complete",
                "Contestants have been randomized. Do you want to keep these changes? Click 'No' to undo."))
            {
                //if no, revert positions
                Entries.Clear();
                var restoredEntries = new List<EventEntrySummary>();
                foreach (var original in originalOrder)
                {
                    // Each original slot takes the first unused row with the same contestant
                    // number. The restoredEntries check lets repeated numbers, including null ones
                    // on blank entries, pair off in order. Example: two null-number rows that were
                    // at positions 4 and 7 get 4 and 7 in shuffled order.
                    var restoredEntry = entriesList.First(x => !restoredEntries.Contains(x) && x.ContestantNumber == original.ContestantNumber);
                    restoredEntry.CompetitionPosition = original.CompetitionPosition;
                    restoredEntries.Add(restoredEntry);
                }

                // Rows are re-added in restored position order, and ReorderEntries then renumbers
                // them 1..n. Any gaps or duplicates in the original positions become sequential.
                foreach (var entry in restoredEntries.OrderBy(x => x.CompetitionPosition))
                {
                    Entries.Add(entry);
                }

                await ReorderEntries();
            }

            NotifyOfPropertyChange(() => CanRandomize);
        }

        /// <summary>
        /// Target index is position minus 2. Example: a row at position 3 (index 2) gives newIndex
        /// 2; MoveEntry(1) puts it at index 1 and ReorderEntries numbers it 2. This depends on
        /// positions matching index + 1, which ReorderEntries keeps after each move.
        /// </summary>
        public async Task MoveUp()
        {
            var newIndex = SelectedEntry.CompetitionPosition - 1;

            await MoveEntry(newIndex - 1, SelectedEntry);

            SelectedEntry.CompetitionPosition = newIndex;
            SetMoveUpDown();
        }

        /// <summary>
        /// Example: a row at position 3 (index 2) gives newIndex 4. MoveEntry reduces that to 3
        /// because the target is past the row, so the row lands at index 3 and becomes position 4.
        /// </summary>
        public async Task MoveDown()
        {
            var newIndex = SelectedEntry.CompetitionPosition + 1;

            await MoveEntry(newIndex, SelectedEntry);

            SelectedEntry.CompetitionPosition = newIndex;
            SetMoveUpDown();
        }

        /// <summary>
        /// Swaps RerideNumber with the entry numbered one lower, flags both as Updated so only
        /// these two are persisted, and moves the row in the list. Example: selected 3 and
        /// neighbour 2 become 2 and 3, and MoveRREntry(1) puts the selected row at index 1. First
        /// throws if no entry has the lower number.
        /// </summary>
        public async Task MoveRRUp()
        {
            var newIndex = SelectedRREntry.RerideNumber - 1;

            var oldEntry = RerideEntries.Where(x => x.RerideNumber == newIndex).First();

            oldEntry.RerideNumber = newIndex + 1;
            oldEntry.Updated = true;

            SelectedRREntry.Updated = true;
            SelectedRREntry.RerideNumber = newIndex;

            await MoveRREntry(newIndex - 1, SelectedRREntry);

            oldEntry.Updated = false;
            SelectedRREntry.Updated = false;

            SetMoveRRUpDown();
        }

        /// <summary>
        /// Mirror of MoveRRUp. Example: selected 2 and neighbour 3 swap numbers; MoveRREntry(3) is
        /// reduced to index 2 because it is past the original index.
        /// </summary>
        public async Task MoveRRDown()
        {
            var newIndex = SelectedRREntry.RerideNumber + 1;

            var oldEntry = RerideEntries.Where(x => x.RerideNumber == newIndex).First();

            oldEntry.RerideNumber = newIndex - 1;
            oldEntry.Updated = true;

            SelectedRREntry.RerideNumber = newIndex;
            SelectedRREntry.Updated = true;

            await MoveRREntry(newIndex, SelectedRREntry);

            oldEntry.Updated = true;

            SelectedRREntry.Updated = true;

            SetMoveRRUpDown();
        }

        /// <summary>
        /// Deletes nothing when any grouped entry has stock assigned, because stock must be removed
        /// before its entry can be deleted. The grid is then reloaded from the service.
        /// </summary>
        public async Task Remove()
        {
            if (SelectedEntry.EventEntries.Any(x => x.StockId != null))
            {
                AddMessage(MessageType.Error, "You cannot delete an entry with a stock assigned. Remove the stock first and then delete the entry.", "");
                return;
            }
            foreach (var eventEntry in SelectedEntry.EventEntries)
            {
                await EventEntryService.DeleteEventEntry(eventEntry, eventEntry.RodeoId);
            }
            // The row is removed locally, and then the whole grid is reloaded from the service,
            // which re-merges and re-sorts every row.
            Entries.Remove(SelectedEntry);

            await PopulateEntries();
        }
        public Task DeleteCompetitor(EventEntrySummary model)
        {
            // Setting the selection makes Remove act on the clicked row and also updates the move
            // buttons.
            SelectedEntry = model;
            return Remove();
        }
        public Task FeatureCompetitor(EventEntrySummary model)
        {
            // The featured flag is sent to the service for every entry grouped in the row.
            return EventEntryService.SetFeatured(model.EventEntries);
        }
        public async Task Drop(object data, int newIndex = -1, object tag = null)
        {
            var dataEntry = data as EventEntrySummary;
            if (data != null)
            {
                await MoveEntry(newIndex, dataEntry);
            }
        }

        /// <summary>
        /// newIndex is an insert position between rows, as GongSolutions' InsertIndex is. When
        /// moving down, it is reduced by one to account for the row's own removal. Example: with 5
        /// rows, dragging index 1 to insert index 4 gives Move(1, 3). An index past the end clamps
        /// to the last row. Positions are renumbered even when nothing moved.
        /// </summary>
        private Task MoveEntry(int newIndex, EventEntrySummary entry)
        {
            var count = Entries.Count;
            var originalIndex = Entries.IndexOf(entry);

            if (newIndex > originalIndex)
            {
                newIndex--;
            }

            if (originalIndex != newIndex)
            {
                if (newIndex > count - 1)
                {
                    Entries.Move(originalIndex, count - 1);
                }
                else
                {
                    Entries.Move(originalIndex, newIndex);
                }
            }
            return ReorderEntries();
        }
        /// <summary>
        /// Renumbers every row 1..n by grid index and saves each grouped EventEntry, one awaited
        /// call per entry whether or not it changed. Example: 3 rows where one is a two-member team
        /// make 4 service calls.
        /// </summary>
        private async Task ReorderEntries()
        {
            //update current temp collection with new positions for display purposes
            for (var i = 0; i < Entries.Count; i++)
            {
                //Label and reride bindings
                foreach (var entry in Entries[i].EventEntries)
                {
                    entry.CompetitionPosition = i + 1;
                    await EventEntryService.UpdatePosition(entry.EventEntryId, entry.CompetitionPosition);
                }
                Entries[i].CompetitionPosition = i + 1;
            }

            NotifyOfPropertyChange(() => Entries);
            //Refresh grid and keep horizontal scroll position
            CollectionViewSource.GetDefaultView(Entries).Refresh();
        }
        /// <summary>
        /// Uses the same insert-index arithmetic as MoveEntry. RerideNumber does not come from the
        /// index here; the callers set it beforehand.
        /// </summary>
        private Task MoveRREntry(int newIndex, RerideEntrySummary entry)
        {
            var count = RerideEntries.Count;
            var originalIndex = RerideEntries.IndexOf(entry);

            if (newIndex > originalIndex)
            {
                newIndex--;
            }

            if (originalIndex != newIndex)
            {
                if (newIndex > count - 1)
                {
                    RerideEntries.Move(originalIndex, count - 1);
                }
                else
                {
                    RerideEntries.Move(originalIndex, newIndex);
                }
            }
            return ReorderRerideEntries();
        }

        /// <summary>
        /// Only rows flagged Updated are written, so only the two swapped rerides are saved.
        /// </summary>
        private async Task ReorderRerideEntries()
        {
            foreach (var re in RerideEntries)
            {
                if (re.Updated)
                {
                    await RerideService.UpdateRerideOrder(re.RerideEntryId, re.RerideNumber);
                }
            }
            
            NotifyOfPropertyChange(() => RerideEntries);
            //Refresh grid and keep horizontal scroll position
            CollectionViewSource.GetDefaultView(RerideEntries).Refresh();
        }

        /// <summary>
        /// Works from the row's index in the list, not from its CompetitionPosition. The first row
        /// can only move down, the last row can only move up, and a row not in the list can do
        /// neither.
        /// </summary>
        private void SetMoveUpDown()
        {
            var index = Entries.IndexOf(SelectedEntry);

            if (index < 0)
            {
                CanMoveUp = CanMoveDown = false;
                return;
            }
            if (index == 0)
            {
                CanMoveUp = false;
                CanMoveDown = true;
                return;
            }
            if (index == Entries.Count - 1)
            {
                CanMoveUp = true;
                CanMoveDown = false;
                return;
            }

            CanMoveUp = CanMoveDown = true;
        }

        private void SetMoveRRUpDown()
        {
            var index = RerideEntries.IndexOf(SelectedRREntry);

            if (index < 0)
            {
                CanMoveRRUp = CanMoveRRDown = false;
                return;
            }
            if (index == 0)
            {
                CanMoveRRUp = false;
                CanMoveRRDown = true;
                return;
            }
            if (index == RerideEntries.Count - 1)
            {
                CanMoveRRUp = true;
                CanMoveRRDown = false;
                return;
            }

            CanMoveRRUp = CanMoveRRDown = true;
        }

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            // An event that arrives while a load is running is dropped, not queued.
            if (IsLoading)
            {
                return;
            }

            try
            {
                IsLoading = true;
                Entries.Clear();
                RerideEntries.Clear();

                var payload = message.Payload;
                // If the payload has no competition, no competition events or no rodeo events, the
                // load stops with both grids left empty.
                if (payload.Competition == null ||
                    payload.AllCompetitionEvents == null ||
                    payload.RodeoEvent.Events == null ||
                    payload.RodeoEvent.Events.Count < 1)
                {
                    IsLoading = false;
                    return;
                }

                IsTimedEvent = payload.Competition.Event.EventType == EventType.Timed;
                UseTagNumber = ActiveRodeo.UseTagNumber && !IsTimedEvent;
                // Rerides are shown for every event except the one whose id is EventIds.TR.
                ShowRerides = payload.Competition.Event.EventId != EventIds.TR;

                // Back-to-back is read from the first rodeo event only, and is false when there is
                // none.
                IsBackToBack = payload.RodeoEvent.Events.FirstOrDefault()?.BackToBack ?? false;

                // Entries load before rerides. Both read the current selection from
                // EventCompetitionSelection rather than from the payload.
                await PopulateEntries();
                await PopulateRerides();

                IsLoading = false;
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown to the user, and IsLoading is reset so later
                // events are handled. The grids may be left partly filled.
                IsLoading = false;
                LoggerService.Instance.Log(Common.Logging.Models.LogLevel.Error, ex, $"Error loading entries: {ex.Message}", null, ActiveRodeoID ?? 0);
                ShowMessage($"Error loading entries: {ex.Message}");
            }
        }

        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            // Loaded is not awaited, so its note is added after activation has returned.
            Loaded();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Copies a published warning into this screen's warn properties.
        /// </summary>
        public void Handle(WarnOnNavigationEvent message)
        {
            var payload = message.Payload;

            WarnOnNavigation = payload.WarnOnNavigation;
            WarnOnNavigationTitle = payload.Title;
            WarnOnNavigationMessage = payload.Message;
        }

        /// <summary>
        /// Gets and merges all event entries by contestant & team, and creates unique team record rows
        /// </summary>
        private async Task PopulateEntries()
        {
            // Section management is recomputed on each load. Loaded always switches it off first.
            SetCanManageSections();
            Entries.Clear();

            var compIds = SelectedCompetitionEventIds;

            // Entries without a TeamId each get their own row. Entries sharing a TeamId merge into
            // the first row created for that team.
            var eventEntries = await EventEntryService.GetByCompetitionEvent(compIds, false);

            var stock = await StockService.GetByCompetitionEventAsync(compIds);

            var members =  eventEntries.Where(ee => ee.MemberId.HasValue).Select(ee => ee.MemberId.Value).Distinct().ToList();
            var events = eventEntries.Select(ee => ee.CompetitionEvent.EventId).Distinct().ToList();
            var eventEntryIds = eventEntries.Select(ee => ee.EventEntryId).ToList();

            // Contestant events are fetched once for all members and matched in memory for each
            // entry.
            var contestantEvents = await ContestantEventService.GetByMemberIds(ActiveRodeoID.Value, members);

            var rideResults = await RideResultService.GetByEventEntries(eventEntryIds);
            // Counter for entries with no member. Their rows are named "Entry #1", "Entry #2" and
            // so on, in fetch order, and the count restarts on each load.
            var summarizedEntries = 1;
            var entryList = new List<EventEntrySummary>();
            foreach (var eventEntry in eventEntries)
            {
                // The match requires the incoming entry to have a TeamId, so rows without a team
                // never merge.
                var entry = entryList.FirstOrDefault(e => eventEntry.TeamId.HasValue && e.TeamId == eventEntry.TeamId);

                if (entry == null)
                {
                    entry = new EventEntrySummary
                    {
                        CompetitionPosition = eventEntry.CompetitionPosition,
                        OriginalPosition = eventEntry.OriginalCompetitionPosition,
                        TeamId = eventEntry.TeamId,
                        IsFeatured = false,
                    };

                    if (eventEntry.TurnoutData != null)
                    {
                        entry.Turnout = eventEntry.TurnoutData;
                        entry.HasTurnout = true;
                    }
                    if (eventEntry.Member != null)
                    {
                        var memberEvents = contestantEvents
                            .Where(ce => ce.MemberId == eventEntry.MemberId && ce.EventId == eventEntry.CompetitionEvent.EventId).ToList();
                        if (memberEvents.Any())
                        {
                            // The contestant number comes from the first contestant event matching
                            // both the member and the event.
                            entry.ContestantNumber = memberEvents.First().ContestantNumber.ToString();
                        }
                        // The name gets the first team that is not of the default team type, when
                        // the member has one.
                        var team = TeamService.GetTeamsForMember(ActiveRodeoID.Value, eventEntry.Member.MemberId).FirstOrDefault(t => !t.TeamTypeId.Equals(TeamTypeIds.Default));
                        entry.ContestantName = eventEntry.Member.GetNickname();

                        if (team != null)
                        {
                            entry.ContestantName += " - " + team.Name;
                        }
                    }
                    else
                    {
                        entry.ContestantName = string.Format($"Entry #{summarizedEntries++}");//No Name
                    }

                    if (eventEntry.Stock != null)
                    {
                        entry.StockName = eventEntry.Stock.Name;
                        var st = stock.FirstOrDefault(s => s.StockId == eventEntry.StockId);
                        if (st != null)
                        {
                            // Rodeo-level stock values override the stock's own name and brand
                            // when they are not empty. Delivery type falls back to the stock's own
                            // value when the rodeo value is Unassigned.
                            entry.TagNumber = st.TagNumber;
                            entry.StockName = string.IsNullOrEmpty(st.Name) ? eventEntry.Stock.Name : st.Name;
                            entry.StockBrand = string.IsNullOrEmpty(st.Brand) ? eventEntry.Stock.Brand : st.Brand;
                            entry.StockDeliveryType = st.DeliveryType == DeliveryType.Unassigned
                                ? st.Stock.DeliveryType.ToString()
                                : st.DeliveryType.ToString();
                        }
                        if (eventEntry.Stock.Contractor != null)
                        {
                            entry.ContractorName = eventEntry.Stock.Contractor.Name;
                            entry.Initials = eventEntry.Stock.Contractor.Initials;
                        }
                    }
                    // A section of 0 or less shows as blank, and blank sorts ahead of every
                    // numbered section in the string sort.
                    entry.SectionNumber = eventEntry.CompetitionEvent.SectionNumber > 0 ? eventEntry.CompetitionEvent.SectionNumber.ToString() : "";
                    
                    entry.EventEntries = new List<EventEntry> { eventEntry };
                    entry.RideResults =
                        rideResults.Where(rr => rr.EventEntryId == eventEntry.EventEntryId).ToList();

                    entryList.Add(entry);
                }
                else
                {
                    if (eventEntry.Member != null)
                    {
                        var memberEvents = contestantEvents
                            .Where(ce => ce.MemberId == eventEntry.MemberId && ce.EventId == eventEntry.CompetitionEvent.EventId).ToList();
                        if (entry.TeamId != null)
                        {
                            // If the row's first entry has event id text "TRHD", the new member is
                            // appended below the existing text. Otherwise the new member is placed
                            // above it.
                            if (entry.EventEntries.First().EventId.ToString() == "TRHD")
                            {
                                entry.ContestantName += Environment.NewLine + eventEntry.Member.GetNickname();
                                // An empty line is added when there is no contestant event, so
                                // numbers stay on the same lines as their names.
                                entry.ContestantNumber += Environment.NewLine + (memberEvents.Any()
                                    ? memberEvents.First().ContestantNumber.ToString()
                                    : "");
                                entry.Turnout = TeamRoperTurnout(entry.Turnout, eventEntry.TurnoutData, true);
                                // A merged turnout counts as present when either member has a
                                // turnout.
                                entry.HasTurnout = entry.HasTurnout || eventEntry.TurnoutData != null;
                            }
                            else
                            {
                                entry.ContestantName = eventEntry.Member.GetNickname() + Environment.NewLine + entry.ContestantName;
                                entry.ContestantNumber = (memberEvents.Any() ? memberEvents.First().ContestantNumber.ToString() : "")
                                    + Environment.NewLine + entry.ContestantNumber;
                                entry.Turnout = TeamRoperTurnout(entry.Turnout, eventEntry.TurnoutData, false);
                                entry.HasTurnout = entry.HasTurnout || eventEntry.TurnoutData != null;
                            }
                        }
                        else
                        {
                            entry.ContestantName += Environment.NewLine + eventEntry.Member.GetNickname();
                            var team = TeamService.GetTeamsForMember(ActiveRodeoID.Value, eventEntry.Member.MemberId).FirstOrDefault(t => !t.TeamTypeId.Equals(TeamTypeIds.Default));

                            if (team != null)
                            {
                                entry.ContestantName += " - " + team.Name;
                            }
                        }
                    }

                    // The merged row keeps every grouped entry, so later position writes and
                    // deletes cover all members.
                    entry.EventEntries.Add(eventEntry);
                    foreach (var rr in
                        rideResults.Where(rr => rr.EventEntryId == eventEntry.EventEntryId).ToList())
                    {
                        entry.RideResults.Add(rr);
                    }
                }
            }
            // Same sort as Save: section text first, then the stored position.
            entryList = entryList.OrderBy(x => x.SectionNumber).ThenBy(x => x.CompetitionPosition).ToList();

            foreach (var entry in entryList)
            {
                Entries.Add(entry);
            }

            NotifyOfPropertyChange(() => Entries);
            NotifyOfPropertyChange(() => HasNoEntries);
            NotifyOfPropertyChange(() => HasDuplicatePositions);
            NotifyOfPropertyChange(() => CanRandomize);

            if (HasNoEntries)
            {
                // For an empty grid, the number of entries to create is filled in from the
                // competition flow.
                EntriesToCreate = CompetitionEventService.GetCompetitionEntryCountFromFlow(compIds);
            }
        }

        /// <summary>
        /// Merges two members' turnout codes into one for display. A null code counts as an empty
        /// one. Code and description are joined with a newline, with the current entry second when
        /// isCurrentHeader is true and first otherwise. AdjustsPayoff is true if either code
        /// adjusts payoff. The id is the larger numeric value of the two: for example, 1 and 3 give
        /// 3.
        /// </summary>
        private TurnoutCode TeamRoperTurnout(TurnoutCode oldEntry, TurnoutCode currentEntry, bool isCurrentHeader)
        {
            var turnoutData = new TurnoutCode();
            //roper may or may not have turnout and only partial turnout on person
            //must be concatenate to show
            if (oldEntry == null)
            {
                oldEntry = new TurnoutCode();
            }
            if (currentEntry == null)
            {
                currentEntry = new TurnoutCode();
            }

            if (isCurrentHeader)
            {
                turnoutData.Code = oldEntry.Code + Environment.NewLine + currentEntry.Code;
                turnoutData.Description = oldEntry.Description + Environment.NewLine + currentEntry.Description;
            }
            else
            {
                turnoutData.Code = currentEntry.Code + Environment.NewLine + oldEntry.Code;
                turnoutData.Description = currentEntry.Description + Environment.NewLine + oldEntry.Description;
            }
            if (oldEntry.AdjustsPayoff || currentEntry.AdjustsPayoff)
            {
                turnoutData.AdjustsPayoff = true;
            }
            else
            {
                turnoutData.AdjustsPayoff = false;
            }

            turnoutData.TurnoutCodeId = (TurnoutCodeIds)Math.Max((int)oldEntry.TurnoutCodeId, (int)currentEntry.TurnoutCodeId);

            return turnoutData;
        }

        /// <summary>
        /// Rerides are loaded from the section-0 competition events in the selection. If none are
        /// selected, each selected competition event is mapped to its section-0 event with one
        /// awaited call per event.
        /// </summary>
        private async Task PopulateRerides()
        {
            RerideEntries.Clear();

            var competitions = EventCompetitionSelection.AllSelectedCompetitionEvents
                .Where(s => s.SectionNumber == 0)
                .ToList();

            var compIds = new List<int>();

            if (competitions != null && competitions.Count > 0)
            {
                compIds = competitions?.Select(c => c.CompetitionEventId).ToList();
            }
            else
            {
                var zeroSectionComps = EventCompetitionSelection.AllSelectedCompetitionEvents;
                foreach (var evt in zeroSectionComps)
                {
                    var zeroComp = await CompetitionEventService.GetZeroSectionCompetitionEvent(evt);
                    compIds.Add(zeroComp.CompetitionEventId);
                }
            }

            var rerides = RerideService.GetRerideEntries(compIds);

            var stock = await StockService.GetRerideStockByCompetitionEventAsync(compIds);

            // A null stock list is replaced with an empty one, so the lookups below return null
            // and fall back to the reride's own stock values.
            if (stock == null)
            {
                stock = new List<RodeoStock>();
            }

            // Name and brand fall back to the reride's own stock and then to an empty string.
            // Delivery type has no such fallback and becomes "Unassigned" when no rodeo stock
            // matches.
            var re =
                rerides.Select(
                    rr =>
                        new RerideEntrySummary
                        {
                            Brand = stock.FirstOrDefault(f => f.StockId == rr.StockId)?.Brand ?? (rr.Stock.Brand ?? string.Empty),
                            DeliveryType = (stock.FirstOrDefault(f => f.StockId == rr.StockId)?.DeliveryType ?? DeliveryType.Unassigned).ToString(),
                            RerideNumber = rr.RerideNumber,
                            StockName = stock.FirstOrDefault(f => f.StockId == rr.StockId)?.Name ?? (rr.Stock.Name ?? string.Empty),
                            ContractorName = rr.Stock.Contractor?.Name ?? string.Empty,
                            RerideEntryId = rr.RerideEntryId
                        }).ToList();

            RerideEntries.AddRange(re);

            // After a reload, nothing is selected and both reride move buttons are off.
            SelectedRREntry = null;
            CanMoveRRUp = false;
            CanMoveRRDown = false;
        }

        /// <summary>
        /// Sets the insert adorner and Move effect only when both the dragged data and the target
        /// are entry rows. In any other case no effect is set here.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            //overriden to prevent accidental drag and drop in wrong direction.
            //fires every mousemove event until mouse is up.
            if (dropInfo.Data is EventEntrySummary && dropInfo.TargetItem is EventEntrySummary)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            // The interface method is synchronous, so the async Drop starts without being awaited.
            // InsertIndex becomes the newIndex that MoveEntry adjusts.
            Drop(dropInfo.Data, dropInfo.InsertIndex, ((FrameworkElement)dropInfo.VisualTarget).Tag)
                .ContinueWith(callback => { });
        }

        /// <summary>
        /// Logs the request and creates EntriesToCreate blank entries for the selected competition
        /// events. A failure is logged and shown. The grid is reloaded in both cases.
        /// </summary>
        public async Task CreateEntries()
        {
            try
            {
                LoggerService.Instance.Info(LogTaskType.DrawMaintenance, $"Adding {EntriesToCreate} Blank entries to rodeo", "", "", SelectedCompetitionEventIds, "");
                await EventEntryService.CreateBlankEntries(EntriesToCreate, SelectedCompetitionEventIds, ActiveRodeoID ?? 0);
            }
            catch (Exception e)
            {
                LoggerService.Instance.Log(Common.Logging.Models.LogLevel.Error, e, $"Error Creating Blank Entries: {e.Message}", null, ActiveRodeoID ?? 0);
                ShowMessage($"Error creating entries: {e.Message}");
            }
            await PopulateEntries();
        }
        public bool CanManageSections
        {
            get { return _canManageSections; }
            set
            {
                _canManageSections = value;
                NotifyOfPropertyChange("CanManageSections");
            }
        }

        public void ManageSections()
        {
            ChangeView<SectionConfigurationViewModel>();
        }

        private bool _canManageSections;

        /// <summary>
        /// Sections can be managed only when the lookup returns exactly one event for the rodeo. A
        /// null result, zero events or several events all switch it off.
        /// </summary>
        private void SetCanManageSections()
        {
            var evt = EventService.GetEventsForRodeo(RodeoId, true);
            
            CanManageSections = evt != null && evt.Count == 1;
        }
    }
}
