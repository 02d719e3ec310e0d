using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Model to display in the ContestantHoldBackView
    /// </summary>
    public class ContestantHoldBackViewModel : Validation.ValidatingScreen<ContestantHoldBackViewModel>, IDialogViewModel
    {
        #region ContestantViewModel

        /// <summary>
        /// A ViewModel that represents the Contestant being held back
        /// </summary>
        private ContestantViewModel _contestant;

        /// <summary>
        /// The contestant.
        /// </summary>
        public ContestantViewModel Contestant
        {
            get => _contestant;
            set
            {
                _contestant = value;
                NotifyOfPropertyChange(() => Contestant);
            }
        }

        #endregion

        #region members

        /// <summary>
        /// A field to hold a collection of the events the Contestant being held back has entered.
        /// </summary>
        private List<EventEntry> _contestantEvents;

        /// <summary>
        /// The contestant id.
        /// </summary>
        private int _contestantId;

        /// <summary>
        /// A collection of contestants to display in the DataGrid
        /// </summary>
        private List<Member> _contestants;

        /// <summary>
        /// A collection of the events in the Competition.
        /// </summary>
        private BindableCollection<CompetitionEvent> _rodeoEvents;

        /// <summary>
        /// The selected contestant.
        /// </summary>
        private Member _selectedContestant;

        /// <summary>
        /// The selected contestant event.
        /// </summary>
        private EventEntry _selectedContestantEvent;

        /// <summary>
        /// The selected event entry.
        /// </summary>
        private EventEntry _selectedEventEntry;

        /// <summary>
        /// A field holding the selected competition event.
        /// </summary>
        private CompetitionEvent _selectedRodeoEvent;

        private string _placementDisplay;

        private string _teamLabel;

        /// <summary>
        /// The contestant models
        /// </summary>
        private BindableCollection<ContestantHoldBackModel> _contestantModels;

        /// <summary>
        /// The selected contestant model
        /// </summary>
        private ContestantHoldBackModel _selectedContestantModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContestantHoldBackViewModel"/> class.
        /// </summary>
        /// <param name="contestantService">The contestant service.</param>
        /// <param name="contestantEventService">The contestant event service.</param>
        /// <param name="eventEntryService">The event entry service.</param>
        /// <param name="competitionEventService">The competition event service.</param>
        /// <param name="teamService">The team service.</param>
        public ContestantHoldBackViewModel(IContestantService contestantService, IContestantEventService contestantEventService, IEventEntryService eventEntryService, ICompetitionEventService competitionEventService, ITeamService teamService)
        {
            ContestantService = contestantService;
            ContestantEventService = contestantEventService;
            EventEntryService = eventEntryService;
            CompetitionEventService = competitionEventService;
            TeamService = teamService;
            Contestant = IoC.Get<ContestantViewModel>();
            RodeoEvents = new BindableCollection<CompetitionEvent>();
            EventEntries = new BindableCollection<EventEntry>();
            ContestantModels = new BindableCollection<ContestantHoldBackModel>();
            UserInList = false;
        }

        /// <summary>
        /// Gets the contestant service.
        /// </summary>
        private IContestantService ContestantService { get; }

        /// <summary>
        /// Gets the contestant event service.
        /// </summary>
        private IContestantEventService ContestantEventService { get; }

        /// <summary>
        /// Gets the event entry service.
        /// </summary>
        private IEventEntryService EventEntryService { get; }

        /// <summary>
        /// Gets the competition event service.
        /// </summary>
        private ICompetitionEventService CompetitionEventService { get; }

        /// <summary>
        /// Gets the team service.
        /// </summary>
        private ITeamService TeamService { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [contestant in list].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [contestant in list]; otherwise, <c>false</c>.
        /// </value>
        private bool UserInList { get; set; }

        /// <summary>
        /// Gets the selected ID of the contestant.
        /// </summary>
        public int ContestantId
        {
            get => _contestantId;

            set
            {
                _contestantId = value;
                NotifyOfPropertyChange(() => ContestantId);
            }
        }

        /// <summary>
        /// Gets or sets the ID for the team mate ID (for team events).
        /// </summary>
        /// <value>
        /// The contestant id team mate.
        /// </value>
        private int ContestantIdTeamMate { get; set; }
        #endregion

        #region properties

        /// <summary>
        /// Gets the before text.
        /// </summary>
        /// <value>
        /// The before text.
        /// </value>
        public string BeforeText
        {
            get
            {
                // The button label switches to "Add Contestant" when the target performance has no
                // rows. AddBeforeContestant reads this label to choose between the Previous and
                // First placements.
                if (ContestantModels.Any())
                {
                    return "Before Contestant";
                }

                return "Add Contestant";
            }
        }

        /// <summary>
        /// Gets or sets the contestants.
        /// </summary>
        /// <value>
        /// The contestants.
        /// </value>
        public List<Member> Contestants
        {
            get => _contestants;
            set
            {
                _contestants = value;
                NotifyOfPropertyChange(() => Contestants);
            }
        }

        /// <summary>
        /// Gets or sets the selected contestant.
        /// </summary>
        /// <value>
        ///   The selected contestant.
        /// </value>
        public Member SelectedContestant
        {
            get => _selectedContestant;
            set
            {
                _selectedContestant = value;
                NotifyOfPropertyChange(() => SelectedContestant);
            }
        }

        /// <summary>
        /// Gets or sets the selected contestant event.
        /// </summary>
        /// <value>
        /// The selected contestant event.
        /// </value>
        public EventEntry SelectedContestantEvent
        {
            get => _selectedContestantEvent;
            set
            {
                _selectedContestantEvent = value;
                NotifyOfPropertyChange(() => SelectedContestantEvent);
                // A cleared selection leaves the target performance list as it is, and does not
                // reload it.
                if (_selectedContestantEvent != null)
                {
                    LoadEventsForSelectedEventType();
                }
            }
        }

        /// <summary>
        /// Gets or sets the contestant's event entries.
        /// </summary>
        public List<EventEntry> ContestantEvents
        {
            get => _contestantEvents;
            set
            {
                _contestantEvents = value;
                NotifyOfPropertyChange(() => ContestantEvents);
            }
        }

        /// <summary>
        /// Gets or sets the placement display.
        /// </summary>
        /// <value>
        /// The placement display.
        /// </value>
        public string PlacementDisplay
        {
            get => _placementDisplay;
            set
            {
                _placementDisplay = value;
                NotifyOfPropertyChange(() => PlacementDisplay);
            }
        }

        /// <summary>
        /// Gets or sets the team label.
        /// </summary>
        /// <value>
        /// The team label.
        /// </value>
        public string TeamLabel
        {
            get => _teamLabel;
            set
            {
                _teamLabel = value;
                NotifyOfPropertyChange(() => TeamLabel);
            }
        }

        /// <summary>
        /// Gets or sets the competition's events.
        /// </summary>
        public BindableCollection<CompetitionEvent> RodeoEvents
        {
            get => _rodeoEvents;
            set
            {
                _rodeoEvents = value;
                NotifyOfPropertyChange(() => RodeoEvents);
            }
        }

        /// <summary>
        /// Gets or sets the contestant models.
        /// </summary>
        /// <value>
        /// The contestant models.
        /// </value>
        public BindableCollection<ContestantHoldBackModel> ContestantModels
        {
            get => _contestantModels;
            set
            {
                _contestantModels = value;
                NotifyOfPropertyChange(() => ContestantModels);
                // BeforeText depends on the contents of ContestantModels, so its change is raised
                // together with this one.
                NotifyOfPropertyChange(() => BeforeText);
            }
        }

        /// <summary>
        /// Gets or sets the selected competition.
        /// </summary>
        public CompetitionEvent SelectedRodeoEvent
        {
            get => _selectedRodeoEvent;
            set
            {
                _selectedRodeoEvent = value;
                NotifyOfPropertyChange(() => SelectedRodeoEvent);
                LoadContestantsForSelectedEvent();
            }
        }

        /// <summary>
        /// Gets or sets the event entries.
        /// </summary>
        public BindableCollection<EventEntry> EventEntries { get; set; }

        /// <summary>
        /// Gets or sets the selected event entry.
        /// </summary>
        /// <value>
        /// The selected event entry.
        /// </value>
        public EventEntry SelectedEventEntry
        {
            get => _selectedEventEntry;
            set
            {
                _selectedEventEntry = value;
                NotifyOfPropertyChange(() => SelectedEventEntry);
            }
        }

        /// <summary>
        /// Gets or sets the selected contestant model.
        /// </summary>
        /// <value>
        /// The selected contestant model.
        /// </value>
        public ContestantHoldBackModel SelectedContestantModel
        {
            get => _selectedContestantModel;
            set
            {
                _selectedContestantModel = value;
                // Choosing a row also selects that row's PrimaryEvent as the reference entry for
                // Before and After placement.
                if (_selectedContestantModel != null)
                {
                    SelectedEventEntry = _selectedContestantModel.PrimaryEvent;
                    NotifyOfPropertyChange(() => SelectedEventEntry);
                }

                NotifyOfPropertyChange(() => SelectedContestantModel);
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Gets a value indicating whether this instance can close.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can close; otherwise, <c>false</c>.
        /// </value>
        bool IDialogViewModel.CanClose => true;

        /// <summary>
        /// Gets a value indicating whether this instance can cancel.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can cancel; otherwise, <c>false</c>.
        /// </value>
        public bool CanCancel => true;

        /// <summary>
        /// Loads the contestants for the selected event.
        /// </summary>
        private void LoadContestantsForSelectedEvent()
        {
            EventEntries.Clear();
            ContestantModels.Clear();
            UserInList = false;

            if (SelectedRodeoEvent == null)
            {
                return;
            }

            // The load runs without being awaited. The grid is filled in the continuation, so
            // EventEntries and ContestantModels are empty until the service call returns. The
            // Clear calls above run first so rows from a previously selected performance never
            // stay visible.
            EventEntryService.GetByCompetitionEventAsync(ActiveRodeoID.Value, new List<int> { SelectedRodeoEvent.CompetitionEventId }).ContinueWith(
                async callback =>
                    {
                        EventEntries.AddRange(callback.Result);

                        // The teams are built only when at least one entry was returned. Otherwise
                        // ContestantModels stays empty, and BeforeText stays "Add Contestant".
                        if (EventEntries.FirstOrDefault() != null)
                        {
                            await PopulateEventEntryTeams();
                        }

                        if (!callback.Result.Any())
                        {
                            EventAggregator.Publish(new ChangeStatusBarErrorTextEvent("No contestants found."));
                        }

                        // The first entry and the first row are selected by default, so Before and
                        // After have a reference entry without the user clicking a row.
                        SelectedEventEntry = EventEntries.FirstOrDefault();
                        SelectedContestantModel = ContestantModels.FirstOrDefault();
                    });

            NotifyOfPropertyChange(() => BeforeText);
        }

        private async Task PopulateEventEntryTeams()
        {
            // The flag is reset before the scan because the method rebuilds the list from the
            // current EventEntries.
            UserInList = false;

            foreach (EventEntry e in EventEntries)
            {
                ContestantHoldBackModel cModel = new ContestantHoldBackModel { RodeoId = ActiveRodeoID.Value };

                if (e.EventTeam != null)
                {
                    cModel.IsTeam = true;
                    TeamMember c = await CheckForTRTeam(e);

                    // A team entry is skipped when no team-roping teammate is found. That happens
                    // when the team type is not TeamRoping or the team has no other member. A
                    // skipped entry adds no row and is not counted toward UserInList.
                    if (c != null && c.Member != null)
                    {
                        // The header always becomes Primary and the heeler always becomes Second,
                        // whichever of the two partners this entry belongs to. The entry's own
                        // member fills the role the teammate does not hold.
                        cModel.Primary = c.EventId == EventIds.TRHD ? c.Member : e.Member;
                        cModel.Second = c.EventId == EventIds.TRHL ? c.Member : e.Member;
                        // All entries tied to the team in this competition event are loaded
                        // together, so both partners move as one unit.
                        cModel.EventEntries = await EventEntryService.GetRelatedByTeam(ActiveRodeoID.Value, e.TeamId.Value, e.CompetitionEventId.Value);
                        cModel.CompetitionPosition = e.CompetitionPosition;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    cModel.IsTeam = false;
                    cModel.Primary = e.Member;
                    cModel.EventEntries = new List<EventEntry> { e };
                    cModel.CompetitionPosition = e.CompetitionPosition;
                }

                // Only the entry's own MemberId is compared with ContestantId. A teammate's id is
                // not checked.
                if (e.MemberId == ContestantId)
                {
                    UserInList = true;
                }

                ContestantModels.Add(cModel);
            }

            NotifyOfPropertyChange(() => BeforeText);
        }

        /// <summary>
        /// Called when [selected event changed].
        /// </summary>
        private void LoadEventsForSelectedEventType()
        {
            RodeoEvents.Clear();

            // Only competition events after the contestant's chosen entry are offered as targets.
            // Setting SelectedRodeoEvent in the continuation triggers the contestant load for the
            // first of them.
            CompetitionEventService.GetCompetitionsAfterEventAsync(ActiveRodeoID.Value, SelectedContestantEvent.EventEntryId).ContinueWith(
                callback =>
                    {
                        RodeoEvents.AddRange(callback.Result);
                        // This setter calls LoadContestantsForSelectedEvent, so picking an event
                        // always reloads the grid. A null value clears the grid and stops there.
                        SelectedRodeoEvent = RodeoEvents.FirstOrDefault();

                        NotifyOfPropertyChange(() => BeforeText);

                        if (!callback.Result.Any())
                        {
                            EventAggregator.Publish(new ChangeStatusBarErrorTextEvent("No events found"));
                        }
                    });
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        public async Task LoadData()
        {
            if (ActiveRodeoID == null || ActiveRodeoID < 0)
            {
                ShowMessage("Rodeo Not Selected", "A rodeo has not been selected.");
                this.ChangeView<SelectRodeoViewModel>();
                return;
            }

            if (ContestantId <= 0)
            {
                ShowMessage("Contestant Not Selected", "A contestant has not been selected");
                this.ChangeView<ContestantListViewModel>();
                return;
            }

            string eventList = string.Empty;
            TeamMember teammate = null;

            // The contestant's events are gathered into a comma-separated list of distinct codes,
            // for example "BB,TR". The trailing comma is trimmed afterwards.
            Contestant.Contestant = await ContestantService.GetMember(ActiveRodeoID.Value, ContestantId);
            ContestantEvents = await EventEntryService.GetEventsForContestant(ActiveRodeoID.Value, ContestantId);

            foreach (EventEntry ce in ContestantEvents)
            {
                // The check uses substring containment, so a code that appears inside an already
                // listed code is not added again.
                if (!eventList.Contains(ce.CompetitionEvent.Event.Code))
                {
                    eventList = $"{eventList}{ce.CompetitionEvent.Event.Code},";
                }

                // Each team entry overwrites teammate, so only the last team-roping partner found
                // is shown.
                if (ce.TeamId != null)
                {
                    teammate = await CheckForTRTeam(ce);
                }
            }

            Contestant.Events = eventList.TrimEnd(',');

            // Selecting the first entry triggers LoadEventsForSelectedEventType through the
            // property setter. This fills the target performance list before the user picks
            // anything.
            SelectedContestantEvent = ContestantEvents.FirstOrDefault();

            if (teammate != null)
            {
                PlacementDisplay = teammate.Member.GetName() + " - " + teammate.Member.MemberNumber;
                // A SequenceNumber of 1 is shown as Header, and any other value is shown as
                // Heeler.
                TeamLabel = "Team " + (teammate.SequenceNumber == 1 ? "Header" : "Heeler");
            }
            else
            {
                PlacementDisplay = string.Empty;
                TeamLabel = string.Empty;
            }

            FocusManager.SetFocus(this, "ContestantEvents");
        }

        /// <summary>
        /// Reloads the data.
        /// </summary>
        private async Task ReloadData()
        {
            if (ActiveRodeoID == null || ActiveRodeoID < 0)
            {
                ShowMessage("Rodeo Not Selected", "A rodeo has not been selected.");
                this.ChangeView<SelectRodeoViewModel>();
                return;
            }

            if (ContestantId <= 0)
            {
                ShowMessage("Contestant Not Selected", "A contestant has not been selected");
                this.ChangeView<ContestantListViewModel>();
                return;
            }

            // Unlike LoadData, this refreshes only the contestant's entries and the current target
            // grid. The chosen target performance stays selected.
            ContestantEvents = await EventEntryService.GetEventsForContestant(ActiveRodeoID.Value, ContestantId);
            EventEntries.Clear();
            ContestantModels.Clear();

            // Without a target performance there is nothing left to reload after the lists are
            // cleared.
            if (SelectedRodeoEvent == null)
            {
                return;
            }

            // The await covers only the scheduling of the continuation, which is itself async.
            // Focus may therefore be set before the grid is refilled.
            await EventEntryService.GetByCompetitionEventAsync(ActiveRodeoID.Value, new List<int> { SelectedRodeoEvent.CompetitionEventId }).ContinueWith(
                async callback =>
                    {
                        EventEntries.AddRange(callback.Result);

                        if (EventEntries.FirstOrDefault() != null)
                        {
                            await PopulateEventEntryTeams();
                        }

                        if (!callback.Result.Any())
                        {
                            EventAggregator.Publish(new ChangeStatusBarErrorTextEvent("No contestants found."));
                        }

                        SelectedContestantModel = ContestantModels.FirstOrDefault();
                    });

            FocusManager.SetFocus(this, "ContestantEvents");
        }

        private async Task<TeamMember> CheckForTRTeam(EventEntry ce)
        {
            TeamMember teammate = null;

            if (ce != null)
            {
                if (ce.TeamId != null)
                {
                    // If the selected event is a Team Roping, we need to also collect the team mate.
                    TeamTypeIds type = TeamService.GetTeamType(ce.TeamId.Value);

                    if (type == TeamTypeIds.Event)
                    {
                        // The teammate is the first team member whose MemberId differs from the
                        // entry's own member. This requires ce.MemberId to have a value.
                        teammate =
                            (await TeamService.GetTeamMembersForTeam(ce.TeamId)).Where(
                                t => t.MemberId != ce.MemberId.Value).FirstOrDefault();
                    }
                }
            }

            return teammate;
        }

        /// <summary>
        /// Called when [send contestant back].
        /// </summary>
        public Task AddBeforeContestant()
        {
            // If the button label is 'Before Contestant', use the previous position, otherwise add at the first position
            if (BeforeText.Contains("Before"))
            {
                return PerformHoldBack(HoldBackContestant.Before);
            }

            return PerformHoldBack(HoldBackContestant.First);
        }

        private void ShowNotSelectedMessage(string title)
        {
            string header = $"Invalid {title}";
            string message = $"The {title} was not selected. Please select a {title} and try again.";

            ShowMessage(header, message);
        }

        private async Task PerformHoldBack(HoldBackContestant placement)
        {
            if (SelectedContestantEvent == null)
            {
                ShowNotSelectedMessage("Contestant Performance");
                return;
            }

            if (SelectedRodeoEvent == null)
            {
                ShowNotSelectedMessage("Target Performance");
                return;
            }

            // First is the only placement allowed without a selected entry. That is the case where
            // the target performance has no contestants and the button reads "Add Contestant".
            if (SelectedEventEntry == null && placement != HoldBackContestant.First)
            {
                ShowNotSelectedMessage("Contestant");
                return;
            }

            // UserInList is set by PopulateEventEntryTeams when any entry in the target
            // performance belongs to ContestantId. This stops the same contestant from being
            // placed twice in one performance.
            if (UserInList)
            {
                // Display user already in list message
                string header = "Invalid HoldBack Selection";
                string message = "The selected contestant is already in this performance.  Use the judges sheet if you wish to change competition position of selected contestant.";

                ShowMessage(header, message);

                return;
            }

            // Previous takes the selected entry's own position, so the moved entry lands in front
            // of it. Next takes that position plus one, so it lands behind it. First always uses
            // position 1. Example: if the selected entry is at 4, Previous gives 4, Next gives 5
            // and First gives 1. Any shifting of the entries already in the performance is left to
            // EventEntryService.HoldBack.
            int position = placement == HoldBackContestant.Before ? SelectedEventEntry.CompetitionPosition : placement == HoldBackContestant.After ? SelectedEventEntry.CompetitionPosition + 1 : 1;

            ContestantHoldBackModel model = SelectedContestantModel;

            // With no selected row (an empty performance), a new model is built from the
            // contestant being moved. For a team entry, the teammate comes from CheckForTRTeam.
            // Second stays null when the team is not team roping or no other member is found.
            if (model == null)
            {
                model = new ContestantHoldBackModel
                            {
                                RodeoId = RodeoId,
                                Primary = Contestant.Contestant,
                                IsTeam = SelectedContestantEvent.TeamId != null && SelectedContestantEvent.TeamId > 0
                            };

                if (SelectedContestantEvent.TeamId != null && SelectedContestantEvent.TeamId > 0)
                {
                    TeamMember teammate = await CheckForTRTeam(SelectedContestantEvent);
                    model.Second = teammate?.Member;
                }
            }
            else if (model.EventEntries.FirstOrDefault().CompetitionEvent == null)
            {
                SelectedContestantModel = ContestantModels.FirstOrDefault();

                model = SelectedContestantModel;
            }

            // The source entry is fetched again before every hold back, so the move works from the
            // stored record and not from the copy held by the grid.
            model.SourceEventEntry = await EventEntryService.Get(SelectedContestantEvent.EventEntryId, false, false);
            model.CompetitionPosition = position;

            // The destination includes the child competition events of the chosen performance, so
            // HoldBack receives every event the entry must be placed into.
            List<CompetitionEvent> competitionEvents = await CompetitionEventService.GetChildCompetitionEventsAsync(model.RodeoId, SelectedRodeoEvent);

            model.DestinationCompetitionEvents = competitionEvents;

            await EventEntryService.HoldBack(model, placement);

            // Reloading after the move refreshes the contestant's entries and the target grid,
            // which also recomputes UserInList and the selected row.
            await ReloadData();
        }

        /// <summary>
        /// Called when [add contestant after].
        /// </summary>
        public Task AddAfterContestant()
        {
            return PerformHoldBack(HoldBackContestant.After);
        }

        /// <summary>
        /// Cancels the request to queue a contestant.
        /// </summary>
        public void Cancel()
        {
            this.ChangeView<ContestantListViewModel>();
        }

        #endregion
    }
}
