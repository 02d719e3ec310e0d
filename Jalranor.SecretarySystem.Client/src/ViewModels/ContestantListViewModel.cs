using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Extensions;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Client.Views;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DataGrid = System.Windows.Controls.DataGrid;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;
using FocusManager = Jalranor.SecretarySystem.Client.Helpers.FocusManager;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	/// <summary>
	/// View model responsible for displaying Contestants for a Rodeo and managing the fee
	/// payment dialog.
	/// </summary>
	public class ContestantListViewModel : ViewModelBase, IHandle<UpdateContestantVisibilityEvent>, IHandle<EditingModeActiveEvent>,
		IHandle<RodeoChangedEvent>
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ContestantListViewModel"/> class.
		/// </summary>
		public ContestantListViewModel(IContestantService contestantService, ICompetitionEventService competitionEventService,
			IEventConfigurationService eventConfigurationService, IContestantEventService contestantEventService,
			ITeamService teamService, IPayoffCalculationService payoffCalculationService,
			IEventEntryService eventEntryService, IDayMoneyCalculationService dayMoneyCalculationService, IStandingsService standingsService,
			IRideResultService rideResultService, IWindowManager windowManager)
		{
			ContestantService = contestantService;
			EventAggregator.Subscribe(this);
			ContestantEventService = contestantEventService;
			TeamService = teamService;
			RideResultService = rideResultService;
			WindowManager = windowManager;
			EventConfigurationService = eventConfigurationService;
			CompetitionEventService = competitionEventService;
			PayoffCalculationService = payoffCalculationService;
			EventEntryService = eventEntryService;
			DayMoneyCalculationService = dayMoneyCalculationService;
			StandingsService = standingsService;
			ContestantEditor = IoC.Get<ContestantEditViewModel>();
			Title = "Contestants";
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the contestant editor.
		/// </summary>
		/// <value>The contestant editor.</value>
		public ContestantEditViewModel ContestantEditor
		{
			get { return _contestantEditor; }
			set
			{
				_contestantEditor = value;
				NotifyOfPropertyChange("ContestantEditor");
			}
		}

		/// <summary>
		/// Gets the window manager.
		/// </summary>
		/// <value>The window manager.</value>
		private IWindowManager WindowManager { get; }

		/// <summary>
		/// Gets the ride result service.
		/// </summary>
		/// <value>The ride result service.</value>
		private IRideResultService RideResultService { get; }

		/// <summary>
		/// Gets the team service.
		/// </summary>
		/// <value>The team service.</value>
		private ITeamService TeamService { get; }

		/// <value>The contestant service.</value>
		private IContestantService ContestantService { get; }

		private IContestantEventService ContestantEventService { get; }

		private IEventConfigurationService EventConfigurationService { get; }

		private ICompetitionEventService CompetitionEventService { get; }

		private IPayoffCalculationService PayoffCalculationService { get; }

		private IEventEntryService EventEntryService { get; }
		private IDayMoneyCalculationService DayMoneyCalculationService { get; }
		private IStandingsService StandingsService { get; }
		/// <summary>
		/// Gets or sets the complete collection of contestant models for the current rodeo
		/// </summary>
		/// <value>The c models.</value>
		private List<RodeoContestantModel> cModels { get; set; }

		/// <summary>
		/// Gets and Sets the filter text
		/// </summary>
		/// <value>The filter.</value>
		public string Filter
		{
			get
			{
				if (string.IsNullOrEmpty(_filter))
				{
					return string.Empty;
				}
				return _filter;
			}
			set
			{
				if (_filter != value)
				{
					// The filter is stored lower-cased, so the getter never returns the caller's
					// original casing; the last-name match below ignores case anyway.
					_filter = value.ToLower();
					// Each change of the filter jumps the selection to the first visible row whose
					// last name starts with the text, in the grid's current sort order; an empty
					// filter leaves the selection where it is.
					ScrollToSelectedItem(_filter);
					NotifyOfPropertyChange("Filter");
				}
			}
		}

		/// <summary>
		/// Gets and sets the data source for the contestant data grid
		/// </summary>
		/// <value>The contestant collection.</value>
		public CollectionViewSource ContestantCollection
		{
			get { return _contestantCollection; }
			set
			{
				_contestantCollection = value;
				NotifyOfPropertyChange("ContestantCollection");
			}
		}

		/// <summary>
		/// Gets and sets the currently selected item in the contestant data grid
		/// </summary>
		/// <value>The selected item.</value>
		public RodeoContestantModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				NotifyOfPropertyChange("SelectedItem");
				// RodeoId is set on the editor before its Model so the editor already has the
				// rodeo when it receives the new contestant; LoadData then fills its teams.
				ContestantEditor.RodeoId = RodeoId;
				ContestantEditor.Model = value;
				_ = ContestantEditor.LoadData();

				NotifyOfPropertyChange(() => CanReplace);
				// Clearing the selection also hides the editor, so the editor is never shown
				// without a contestant.
				ShowEditor = value != null;
				NotifyOfPropertyChange(() => UpdateConButtonVisible);
				NotifyOfPropertyChange(() => CanTrade);
			}
		}

		/// <summary>
		/// The current sort applied to the data grid
		/// </summary>
		private DataGridSortingEventArgs currentSort;

		/// <summary>
		/// Gets and sets whether the editor UI is to be shown
		/// </summary>
		/// <value><c>true</c> if show editor; otherwise, <c>false</c>.</value>
		public bool ShowEditor
		{
			get { return _showEditor; }
			set
			{
				_showEditor = value;
				NotifyOfPropertyChange("ShowEditor");
			}
		}

		public bool CanReplace
		{
			get
			{
				return ReplacementAllowed();
			}
		}

		public bool CanTrade
		{
			get
			{
				return SelectedMemberId != null;
			}
		}

		public bool UpdateConButtonVisible
		{
			get
			{
				return !ShowEditor;
			}
		}

		/// <summary>
		/// Gets the parent screen for keyboard events.
		/// </summary>
		/// <value>The parent screen.</value>
		public IViewAware ParentScreen { get { return this; } }
		public string CurrentItemElementNameToFocus { get { return ""; } }

		/// <summary>
		/// Gets the Member ID for the selected contestant
		/// </summary>
		/// <value>The selected member id.</value>
		public int? SelectedMemberId
		{
			// Null when nothing is selected; CanTrade, and the guards in the turnout, hold-back,
			// trade and replacement actions, rely on this null.
			get { return SelectedItem?.Contestant.MemberId; }
		}

		public bool EditMode { get; set; }

		/// <summary>
		/// Sets focus to the first control on the view.
		/// </summary>
		public void Focus()
		{
			FocusManager.SetFocus(this, "SearchText");
		}

		/// <summary>
		/// Executes the search.
		/// </summary>
		/// <param name="keyArgs">The key args.</param>
		public void ExecuteFilterView(KeyEventArgs keyArgs)
		{
			if (keyArgs.Key == Key.Return)
			{
				FeeMaintenance();
			}
		}

		/// <summary>
		/// Updates the events for contestant.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		public async void UpdateEvents(object sender, SelectionChangedEventArgs e)
		{
			if (SelectedMemberId != null)
			{
				// The awaited result is discarded; the active event list below is built from the
				// EventEntryData already held by the selected row.
				await ContestantEventService.GetEventsForContestant(ActiveRodeoID.Value, SelectedMemberId.Value);
				// The selection can change while the call above is awaited, so it is checked again
				// before it is read.
				if (SelectedItem == null)
				{
					return;
				}
				// Builds one "Code: Description" entry per competition event, with duplicates
				// removed. For example, two entries in the same event and competition give a
				// single entry, not two.
				ContestantEditor.ActiveEvents = string.Join(", ",
					SelectedItem.EventEntryData.Where(x => x.CompetitionEvent != null)
						.Select(x => x.CompetitionEvent.Event.Code + ": " + x.CompetitionEvent.Competition.Description).Distinct().ToList());
			}
		}

		/// <summary>
		/// Handles the key press.
		/// </summary>
		/// <param name="context">The context.</param>
		public void HandleKeyPress(ActionExecutionContext context)
		{
			var keyArgs = context.EventArgs as KeyEventArgs;
			if (keyArgs != null)
			{
				var keyText = (keyArgs.Key.ToString());
				// Only the first character of the key name is tested, but the length check above
				// limits this to one-character key names, which are the letter keys.
				var validateChar = new Regex(@"^[a-zA-Z']");
				if (keyText.Length == 1 && validateChar.IsMatch(keyText) && !EditMode)
				{
					// if user is entering letters in the grid then puts cursor into search box so
					// letters are immediately entered and it does a search.
					if (!FocusManager.FindChild(this, "SearchText").IsFocused)
					{
						FocusManager.SetFocus(this, "SearchText");
					}
					// Assigning the same value raises no change, because the setter ignores equal
					// values; the letter itself arrives through the search box once it has focus.
					Filter = Filter;
				}
				if (keyArgs.Key == Key.Down || keyArgs.Key == Key.Up)
				{
					HandleGridArrowNav(keyArgs);
				}
			}
		}

		public void HandleGridArrowNav(KeyEventArgs keyArg)
		{
			if (_contestantCollection == null)
			{
				return;
			}
			if (keyArg.Key == Key.Down)
			{
				// The down arrow pressed
				_contestantCollection.View.MoveCurrentToNext();
				if (_contestantCollection.View.CurrentItem == null)
				{
					// if current item becomes null then moves cursor to the top of the list
					_contestantCollection.View.MoveCurrentToFirst();
				}
			}
			else
			{
				// The up arrow pressed
				_contestantCollection.View.MoveCurrentToPrevious();
				if (_contestantCollection.View.CurrentItem == null)
				{
					// if current item becomes null then moves cursor to the bottom of the list
					_contestantCollection.View.MoveCurrentToLast();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is loading.
		/// </summary>
		/// <value><c>true</c> if this instance is loading; otherwise, <c>false</c>.</value>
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
		/// Loads the data.
		/// </summary>
		public void LoadData()
		{
			// The load runs on a background worker; the grid source is replaced only in the
			// completion callback.
			RunInBackground(LoadDataBackground, null, LoadDataBackgroundCompleted);
		}

		private void LoadDataBackground(object sender, DoWorkEventArgs e)
		{
			IsLoading = true;
			// With no active rodeo, e.Result stays null and the completion handler keeps the
			// existing list and grid source.
			if (ActiveRodeo != null)
			{
				// The active rodeo is refreshed before its contestants are read, so the query uses
				// current rodeo data.
				ExecuteTaskSynchronously(GetActiveRodeo());
				e.Result = ContestantService.GetContestantsAtRodeo(ActiveRodeo);
			}
			ShowEditor = false;
		}

		private void LoadDataBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			var resultList = e.Result as List<RodeoContestantModel>;
			// Save the current selection
			var prevSelection = SelectedItem;
			if (resultList != null)
			{
				cModels = resultList;
				ContestantCollection = new CollectionViewSource()
				{
					Source = resultList
				};
			}
			IsLoading = false;
			// A new CollectionViewSource has no sort descriptions, so the last grid sort is
			// applied again here.
			if (currentSort != null)
			{
				SortHandler(currentSort);
			}
			if (prevSelection != null)
			{
				// Keep an item selected.  Need to find the previously selected instance in the updated list
				SelectedItem = cModels.FirstOrDefault(x => x.Contestant?.MemberId == prevSelection.Contestant?.MemberId);
			}
			if (SelectedItem != null)
			{
				ScrollToSelectedItem(SelectedItem);
			}
			// Scroll back to the row that was selected.
		}

		/// <summary>
		/// Scrolls to the provided contestant model
		/// </summary>
		/// <param name="item">The item.</param>
		private void ScrollToSelectedItem(RodeoContestantModel item)
		{
			// Only raises a change notification for SelectedItem; the view does the scrolling when
			// it sees that notification.
			NotifyOfPropertyChange(() => SelectedItem);
		}

		/// <summary>
		/// Scrolls to selected item based on search string
		/// </summary>
		/// <param name="searchStr">The search string.</param>
		private void ScrollToSelectedItem(string searchStr)
		{
			if (string.IsNullOrEmpty(searchStr) || ContestantCollection == null)
			{
				return;
			}

			// The list is searched in view order, so with a descending sort the match is the last
			// such name in alphabetical order.
			var item = ContestantCollection.View.Cast<RodeoContestantModel>().ToList()
								.Where(s => s.Contestant.LastName.StartsWith(searchStr, StringComparison.InvariantCultureIgnoreCase))
								.FirstOrDefault();
			if (item != null)
			{
				SelectedItem = item;
			}
		}

		/// <summary>
		/// Gets the sort direction.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="defaultDirection">The default direction.</param>
		/// <returns></returns>
		private ListSortDirection GetSortDirection(ICollectionView data, string propertyName, ListSortDirection defaultDirection = ListSortDirection.Ascending)
		{
			// Clicking a column already sorted in its default direction flips it. Any other state
			// returns the default. For example, with Ascending as the default: no sort gives
			// Ascending, Ascending gives Descending, and Descending gives Ascending again.
			bool hasSort = data.SortDescriptions.Any(s => s.PropertyName == propertyName);
			var sortDir = defaultDirection;
			if (hasSort)
			{
				ListSortDirection currentSortDir = data.SortDescriptions.First(s => s.PropertyName == propertyName).Direction;
				if (currentSortDir == defaultDirection)
				{
					sortDir = currentSortDir == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
				}
			}
			return sortDir;
		}

		/// <summary>
		/// Handlers the sort.
		/// </summary>
		/// <param name="e">The <see cref="DataGridSortingEventArgs"/> instance containing the event data.</param>
		public void SortHandler(DataGridSortingEventArgs e)
		{
			if (e.Column.SortMemberPath == "Contestant")
			{
				// The Contestant column holds an object, so it is sorted by last name instead.
				ListSortDirection sortDirection = GetSortDirection(ContestantCollection.View, "Contestant.LastName");

				ContestantCollection.SortDescriptions.Clear();
				ContestantCollection.SortDescriptions.Add(new SortDescription("Contestant.LastName", sortDirection));
				e.Handled = true;
			}
			else if (e.Column.SortMemberPath.StartsWith("Is"))
			{
				// Columns whose names start with "Is" are flags, and they sort descending on the
				// first click so the marked rows come first.
				ListSortDirection sortDirection = GetSortDirection(ContestantCollection.View, e.Column.SortMemberPath, ListSortDirection.Descending);

				ContestantCollection.SortDescriptions.Clear();
				ContestantCollection.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, sortDirection));
				e.Handled = true;
			}
			else
			{
				ListSortDirection sortDirection = GetSortDirection(ContestantCollection.View, e.Column.SortMemberPath);

				ContestantCollection.SortDescriptions.Clear();
				ContestantCollection.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, sortDirection));
				e.Handled = true;
			}
			// This sort is kept so LoadDataBackgroundCompleted can apply it again after a reload.
			// Calling the method again with the same arguments flips the direction, because
			// GetSortDirection reads the sort that is currently applied.
			currentSort = e;
		}

		/// <summary>
		/// Launches the fee maintenance dialog from the data source
		/// </summary>
		/// <param name="keyArgs">Key event args</param>
		public void FeeMaintenanceEnter(KeyEventArgs keyArgs)
		{
			if (keyArgs.Key == Key.Return)
			{
				FeeMaintenance();
			}
		}

		/// <summary>
		/// Launches the fee maintenance dialog.
		/// </summary>
		public void FeeMaintenance()
		{
			if (SelectedItem != null)
			{
				var feeDataModel = IoC.Get<FeeMaintenanceViewModel>();
				feeDataModel.SetContestantIds(SelectedItem.Contestant.MemberId);

				var dialogModel = IoC.Get<DialogViewModel>();

				dialogModel.Content = feeDataModel;
				dialogModel.Title = "Fee Maintenance";
				dialogModel.ShowOkButton = false;
				dialogModel.ShowCancelButton = true;
				dialogModel.CancelButtonText = "Done";

				// This is modal, so the line after it runs only after the dialog is closed.
				_ = WindowManager.ShowDialog(dialogModel);

				feeDataModel.Title = "Contestants";
			}
			else
			{
				ShowContestantNotSelected();
			}
		}

		/// <summary>
		/// Shows the contestant not selected.
		/// </summary>
		private void ShowContestantNotSelected()
		{
			ShowMessage("No Contestant Selected");

			EventAggregator.Publish(new ChangeStatusBarInfoTextEvent("No Contestant Selected"));
		}

		/// <summary>
		/// Clears the search term, which displays all records.
		/// </summary>
		public void SearchBtn()
		{
			Filter = string.Empty;
		}

		/// <summary>
		/// Opens the Row
		/// </summary>
		/// <param name="item">The item.</param>
		public void RowSelect(RodeoContestantModel item)
		{
			FeeMaintenance();
		}

		/// <summary>
		/// Updates selected contestant.
		/// </summary>
		public void Update()
		{
			ShowEditor = true;
			NotifyOfPropertyChange(() => UpdateConButtonVisible);
		}

		/// <summary>
		/// Opens the dialog to add a contestant.
		/// </summary>
		/// <returns></returns>
		public async void Add()
		{
			string controlCode = "";
			do
			{
				// The code is cleared at the start of each pass; only a dialog that returns
				// "NewContestant" opens the add dialog again.
				controlCode = "";
				var vm = IoC.Get<ContestantAddViewModel>();

				var dialog = IoC.Get<DialogViewModel>();

				// Set the dialog view model so I can close it from within the contestant add widget.
				dialog.Content = vm;
				dialog.Title = "Add Contestant" + vm.Title;

				vm.SubTitle = "Add Contestant";
				vm.ContractPersonnelTypeId = null;

				var result = WindowManager.ShowDialog(dialog);

				if (result.HasValue && result == true)
				{
					// With no contestant selected a replacement goes to the branch below, which
					// stops at its NoSelectedError check.
					if (vm.AddAsReplacement && vm.SelectedContestant != null)
					{
						// Copy from masterfile

						var contestantMM = await ContestantService.GetMemberMaster(vm.SelectedContestant.MemberId.Value);

						// A replacement is first copied from the master file into the rodeo's
						// members, and the new MemberId replaces the selected master id.
						var member = await ContestantService.AddMemberMasterAsMember(contestantMM, RodeoId);
						vm.SelectedContestant.MemberId = member.MemberId;
						// Check if the contestant was already added
						var con = await ContestantEventService.GetEventCodesForMemberAsync(RodeoId, member.MemberId);
						// An empty event-code string means the member has no events at this rodeo
						// yet, so only then is the replacement added.
						if (string.IsNullOrEmpty(con))
						{
							await ContestantService.AddReplacementContestant(RodeoId, vm.SelectedContestant);
							AddMessage(MessageType.Success, $"Member {member.MemberNumber} successfully added to rodeo.");
						}
						else
						{
							AddMessage(MessageType.Success, $"Member {member.MemberNumber} already added to rodeo in events {con}");
						}
						vm.AddAsReplacement = false;

						// Refreshing Key.
						this.ChangeView<ContestantListViewModel>();
					}
					else
					{
						bool? done = null;
						bool isAddComplete = false;
						do
						{
							// A null contestant or MemberId is looked up as 0 here, so the
							// NoSelectedError check below is reached. Declining the prompt ends
							// this loop with a code that does not restart the outer loop.
							if (await ContestantService.GetMemberFromMaster(RodeoId, vm.SelectedContestant?.MemberId ?? 0) != null)
							{
								if (!AskYesNoQuestion("Already Assigned", @"This contestant has already been assigned to this rodeo, are you sure you want to continue?"))
								{
									controlCode = "AlreadyAssignedError";
									break;
								}
							}

							var evtVm = IoC.Get<ContestantEventViewModel>();

							if (vm.SelectedContestant == null)
							{
								controlCode = "NoSelectedError";
								break;
							}

							evtVm.MemberMasteridId = vm.SelectedContestant.MemberId.GetValueOrDefault();
							evtVm.EnableContestantNumber = true;
							evtVm.ContestantNumber = vm.SelectedContestant.ContestantNumber.GetValueOrDefault();
							dialog.Content = evtVm;
							// The handler is added to the same dialog instance on every "NewEvent"
							// pass, so it is attached once for each pass.
							dialog.DoCloseMethod += evtVm.CancelButton;
							dialog.Title = evtVm.Title;
							dialog.ShowOkButton = false;
							dialog.ShowCancelButton = false;
							dialog.CancelButtonText = "Done";
							done = WindowManager.ShowDialog(dialog);
							isAddComplete = evtVm.AddComplete;

							controlCode = evtVm.CloseStatus;
						} while (controlCode == "NewEvent");
						// A null dialog result skips both the message and the view refresh.
						if (done != null)
						{
							if (isAddComplete)
							{
								AddMessage(MessageType.Success, $"Member {vm.SelectedContestant.MemberNumber} successfully added to rodeo.");
							}
							this.ChangeView<ContestantListViewModel>();
						}
					}
				}
			} while (controlCode == "NewContestant");
			Title = "Contestants";
		}

		/// <summary>
		/// Checks to see if contestant rode in all events and already has points then returns true
		/// </summary>
		/// <returns></returns>
		private async Task<bool> HasPointsInAllAssignedPerfs()
		{
			if (!SelectedMemberId.HasValue)
			{
				return false;
			}
			if (await ContestantEventService.HasPointsInAllAssignedPerfs(RodeoId, SelectedMemberId.Value))
			{
				var message = string.Format(Resources.ContestantAlreadyHasPointsMessage, SelectedItem.Contestant.PublishName);
				ShowMessage(Resources.ContestantAlreadyHasPointsTitle, message);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether [has events].
		/// </summary>
		/// <returns></returns>
		private async Task<bool> HasEvents()
		{
			if (!SelectedMemberId.HasValue)
			{
				return false;
			}
			if (!(await ContestantEventService.HasEvents(RodeoId, SelectedMemberId.Value)))
			{
				var message = $"The contestant '{SelectedItem.Contestant.PublishName}' does not have any events.";
				ShowMessage("No Events", message);
				return false;
			}
			return true;
		}

		public async Task TurnoutContestant()
		{
			// Get the events for the selected contestant
			if (!await HasEvents())
			{
				// if there is no events created return and do nothing.
				return;
			}
			// This check shows its own message when it returns true, so the turnout simply stops
			// here.
			if (await HasPointsInAllAssignedPerfs())
			{
				return;
			}
			if (!SelectedMemberId.HasValue)
			{
				return;
			}

			// Open dialog.
			var vm = IoC.Get<ContestantTurnoutViewModel>();
			vm.ContestantId = SelectedMemberId.Value;
			// Null here means no forced-turnout entries are passed in.
			vm.EventEntries = null; // only passed in when forced turnout is checked.
			var dialogTitle = $"Turnout - {SelectedItem.Contestant.GetName()}";
			// The dialog result is not checked, so the payoff work below runs even if the dialog
			// was closed without a turnout.
			ShowCustomDialog(vm, dialogTitle, false, true, false, false, "Done", "Close", "Yes", "No");

			//Calculate payoff on all competition events that are turned out.

			//gather CompetitionEvents.
			var compEvtIds = new List<int>();
			var selectedCompEvents = new List<CompetitionEvent>();
			foreach (var entry in SelectedItem.EventEntryData)
			{
				// Every child competition event under each of the contestant's entries is gathered
				// and then marked complete.
				selectedCompEvents.AddRange(CompetitionEventService.GetChildCompetitionEvents(RodeoId, entry.CompetitionEvent));
			}

			//	TurnOut
			foreach (var compEvt in selectedCompEvents)
			{
				await CompetitionEventService.SetComplete(compEvt.CompetitionEventId);
			}


			//	Calc Payout
			var events = selectedCompEvents.Select(x => x.Event).ToList();
			foreach (var evt in events)
			{
				compEvtIds.Clear();
				// One pass runs for each entry in selectedCompEvents, so an event that appears
				// several times is calculated several times.
				var config = EventConfigurationService.GetEventConfigForRodeoEvent(RodeoId, evt.EventId);
				// Calculate Day Money
				if (config.DayMoneyPayoutPositions > 0)
				{
					var cEvts = await CompetitionEventService.GetSamePerfCompetitionEvents(
						selectedCompEvents.Where(c => c.EventId == evt.EventId).First().CompetitionEventId);

					// If contestant has already been turned out and wants to turnout on a different day then
					// two seperate performances are created and there are no matches.  This checks the first
					// performance to see if rides are complete then computes day money
					// for all other performances for the event.
					var otherPerfs = await EventEntryService.GetNonMatchingOriginalCEs(cEvts, RodeoId);
					if (otherPerfs != null && otherPerfs.Count > 0)
					{
						var dayMoneyOtherPerfs = await DayMoneyCalculationService.GetDayMoneyAsync(ActiveRodeo.RodeoId, evt.EventId, otherPerfs);
						dayMoneyOtherPerfs.CompetitionEventIds = otherPerfs;
						await RideResultService.SaveDayMoneyPayoffs(dayMoneyOtherPerfs, ActiveRodeo.RodeoId);
					}
					if (await StandingsService.AllRidesComplete(cEvts))
					{
						// The go type is read from the first gathered competition event of the
						// event in this pass.
						if (selectedCompEvents.FirstOrDefault(c => c.EventId == evt.EventId).GoType == GoType.GoRounds)
						{
							var dayMoney = await DayMoneyCalculationService.GetDayMoneyAsync(ActiveRodeo.RodeoId, evt.EventId, cEvts);
							dayMoney.CompetitionEventIds = cEvts;
							await RideResultService.SaveDayMoneyPayoffs(dayMoney, ActiveRodeo.RodeoId);
						}
					}
				}

				// Calculate Gold Saddle if an event is set up as days instead of rounds (SBR)
				// and has days set up instead of goes.
				if (await CompetitionEventService.DoCalcPayout(config, selectedCompEvents))
				{
					// compEvtIds is cleared at the top of each pass, so the standings and payoff
					// calls only get this event's competition events.
					compEvtIds.AddRange(selectedCompEvents.Where(x => x.EventId == evt.EventId).Select(x => x.CompetitionEventId));
					await RideResultService.UpdateStandingsPayoff(RodeoId, compEvtIds);
					await PayoffCalculationService.CalculateAndSavePayoffForEventAsync(RodeoId, compEvtIds);
				}
			}
			// Reloads the list so the grid shows the new turnout and payoff state.
			LoadData();
		}

		public async Task HoldBackContestant()
		{
			// Get the events for the selected contestant
			if (!await HasEvents())
			{
				// if there is no events created do nothing.
				return;
			}
			if (!SelectedMemberId.HasValue)
			{
				return;
			}

			// Open dialog.
			var vm = IoC.Get<ContestantHoldBackViewModel>();
			vm.ContestantId = SelectedMemberId.Value;
			var dialogTitle = $"Hold Back - {SelectedItem.Contestant.GetName()}";
			var result = ShowCustomDialog(vm, dialogTitle, false, true, false, false, "Done", "Close", "Yes", "No");

			// A null dialog result means the dialog was dismissed without a result, so the list is
			// not reloaded.
			if (result != null)
			{
				LoadData();
			}
		}

		/// <summary>
		/// Updates the contestant visibility callback from editor screen.
		/// </summary>
		/// <param name="message">if set to <c>true</c> [show editor].</param>
		public void Handle(UpdateContestantVisibilityEvent message)
		{
			if (message != null)
			{
				ShowEditor = message.Payload;
				NotifyOfPropertyChange(() => UpdateConButtonVisible);
			}
		}

		public void Handle(EditingModeActiveEvent message)
		{
			if (message.Payload)
			{
				EditMode = true;
			}
			else
			{
				EditMode = false;
			}
		}

		protected override void OnActivate()
		{
			// Subscribing again on each activation relies on the aggregator not adding the same
			// handler twice.
			EventAggregator.Subscribe(this);
			Title = "Contestants";
			LoadData();
			base.OnActivate();
		}

		// This is called before a deactivate closes the ui.
		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);
		}

		public void Trade()
		{
			if (!SelectedMemberId.HasValue)
			{
				return;
			}

			// Open dialog.
			var vm = IoC.Get<ContestantTradeViewModel>();
			vm.MemberId = SelectedMemberId.Value;
			var dialogTitle = $"Trade - {SelectedItem.Contestant.GetName()}";			
			ShowCustomDialog(vm, dialogTitle, false, true, false, false, "Done", "Close", "Yes", "No");
		}

		/// <summary>
		/// Opens the dialog to replace a contestant
		/// </summary>
		/// <returns></returns>
		public async Task Replacement()
		{
			if (SelectedMemberId != null && ActiveRodeoID != null)
			{
				// A team roper with a roping entry not yet turned out (no code, or Unknown) has to
				// be turned out before being replaced.
				if (SelectedItem.EventEntryData.Any(x => x.CompetitionEvent != null &&
					(x.CompetitionEvent.Event.EventId == EventIds.TRHD
					|| x.CompetitionEvent.Event.EventId == EventIds.TRHL) && !(x.TurnoutCodeId > TurnoutCodeIds.Unknown)))
				{
					ShowMessage("Team Roper being replaced must be turned out first.");
					return;
				}

				var teamMembers = await TeamService.GetTeamMembersForMemberAndType(ActiveRodeoID.Value, SelectedMemberId.Value, TeamTypeIds.Event);

				var otherTeamMember = teamMembers.FirstOrDefault(t => t.MemberId != SelectedMemberId.Value);
				if (otherTeamMember != null)
				{
					// A partner missing from the loaded list or with no team-roping entry gives
					// null, as there is no roping turnout of theirs to refuse on.
					var roperRnd = cModels.FirstOrDefault(c => c.Contestant.MemberId == otherTeamMember.MemberId)
						?.EventEntryData.FirstOrDefault(x => x.CompetitionEvent != null && (x.CompetitionEvent.Event.EventId == EventIds.TRHD ||
						x.CompetitionEvent.Event.EventId == EventIds.TRHL));
					// If the partner already has a turnout code above NotEntered, replacement is
					// refused.
					if (roperRnd?.TurnoutCodeId > TurnoutCodeIds.Unknown)
					{
						ShowMessage("Team Roper partner cannot be turned out.");
						return;
					}
				}

				// Only the header and heel event ids are used to look up rides, so HasRides shows
				// whether roping runs exist.
				var rides = await RideResultService.GetRidesForContestant(ActiveRodeoID.Value, new List<int>() { SelectedMemberId.Value },
					SelectedItem.ContestantEventList.Select(e => e.EventId).Where(e => e == EventIds.TRHD || e == EventIds.TRHL).ToList(),
					true);

				var vm = IoC.Get<ContestantReplacementViewModel>();
				vm.MemberId = SelectedMemberId.Value;
				vm.HasRides = rides.Any();
				vm.Rides = rides;
				var dialogTitle = $"Replacement - {SelectedItem.Contestant.GetName()}";
				ShowCustomDialog(vm, dialogTitle, false, false, false, false, "Ok", "Close", "Yes", "No");
			}
		}

		/// <summary>
		/// Checks to see if the selected contestant is eligible for replacement.  They have to have
		/// already been turned out of at least one event and have not been turned out of a different
		/// event.
		/// </summary>
		/// <returns></returns>
		private bool ReplacementAllowed()
		{
			if (SelectedItem != null)
			{
				// Replacement is allowed only for a contestant marked in header or heel roping who
				// has a roping entry above NotEntered.
				if (!string.IsNullOrWhiteSpace(SelectedItem.IsTRHD) || !string.IsNullOrWhiteSpace(SelectedItem.IsTRHL))
				{
					if (SelectedMemberId != null)
					{
						if (SelectedItem.EventEntryData.Any(x => x.CompetitionEvent != null && (x.CompetitionEvent.Event.EventId == EventIds.TRHD
							|| x.CompetitionEvent.Event.EventId == EventIds.TRHL)))
						{
							if (SelectedItem.EventEntryData.Any(x => x.CompetitionEvent != null && (x.CompetitionEvent.Event.EventId == EventIds.TRHD
								|| x.CompetitionEvent.Event.EventId == EventIds.TRHL) && x.TurnoutCodeId > TurnoutCodeIds.Unknown))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public void Handle(RodeoChangedEvent message)
		{
			// A rodeo change clears the search filter; the list itself is reloaded by LoadData on
			// activation.
			SearchBtn();
		}
		#endregion

		#region Fields

		private string _filter;

		/// <summary>
		/// The contestant model associated with the editor screen
		/// </summary>
		private RodeoContestantModel _selectedItem;

		/// <summary>
		/// Whether to display the editor screen - placed here to ensure the editor is not
		/// shown when the data grid is loaded.
		/// </summary>
		private bool _showEditor;

		/// <summary>
		/// The bindable object for the contestant data grid
		/// </summary>
		private CollectionViewSource _contestantCollection;

		/// <summary>
		/// The contestant editor
		/// </summary>
		private ContestantEditViewModel _contestantEditor;

		/// <summary>
		/// Whether the rodeo data is currently loading
		/// </summary>
		private bool _isLoading;

		#endregion
	}
}
