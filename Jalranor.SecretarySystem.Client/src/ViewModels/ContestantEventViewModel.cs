/*
 * Runs a modal, multi-step dialog that enters one contestant into a rodeo event. The steps are:
 * pick an event; for TRHL or TRHD, pick a partner and form a team; pick a long-go competition;
 * then place the entry before or after an existing entry in that competition's running order.
 * Property setters drive the flow: setting SelectedEvent loads the competitions, setting
 * SelectedRodeoEvent loads the entry list, and NotifyAllTheVariables re-raises the derived
 * visibility flags the view binds to. Saving creates ContestantEvent records (tracked in
 * NewContestantEvents), EventEntry rows, teams and fees through the injected services, and Cancel
 * and ClearNew undo this session's records while AddComplete is still false. LoadData must run
 * first, after MemberId or MemberMasteridId has been set, so that Contestant and Events are filled
 * before any selection is made.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels
{
    using Caliburn.Micro;
    using Jalranor.SecretarySystem.Client.Helpers;
    using Jalranor.SecretarySystem.Client.Models;
    using Jalranor.SecretarySystem.Data.Local.Contracts;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services;
    using Jalranor.SecretarySystem.Services.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    using CompetitionType = Common.Enum.CompetitionType;
    using EventIds = Common.Enum.EventIds;
    using LogLevel = Common.Logging.Models.LogLevel;
    using LogTaskType = Common.Logging.Models.LogTaskType;
    using LoggerService = Common.Logging.LoggerService;
    using TeamTypeIds = Common.Enum.TeamTypeIds;
    using TurnoutCodeIds = Common.Enum.TurnoutCodeIds;

    /// <summary>
    /// Defines the <see cref="ContestantEventViewModel" />
    /// </summary>
    public class ContestantEventViewModel : ViewModelBase, IDialogViewModel
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContestantEventViewModel"/> class.
        /// </summary>
        /// <param name="contestantService"><see cref="IContestantService"/></param>
        /// <param name="contestantEventService"><see cref="IContestantEventService"/></param>
        /// <param name="competitionService"><see cref="ICompetitionService"/></param>
        /// <param name="eventService"><see cref="IEventService"/></param>
        /// <param name="eventEntryService"><see cref="IEventEntryService"/></param>
        /// <param name="replacementService"><see cref="IReplacementService"/></param>
        /// <param name="eventFeeConfigurationService"><see cref="IEventFeeConfigurationService"/></param>
        /// <param name="competitionEventService"><see cref="ICompetitionEventService"/></param>
        /// <param name="teamService"><see cref="ITeamService"/></param>
        /// <param name="rideResultService"><see cref="IRideResultService"/></param>
        /// <param name="feeMaintenanceService"><see cref="IFeeMaintenanceService"/></param>
        /// <param name="configurationService"><see cref="IEventConfigurationService"/></param>
        public ContestantEventViewModel(
            IContestantService contestantService,
            IContestantEventService contestantEventService,
            ICompetitionService competitionService,
            IEventService eventService,
            IEventEntryService eventEntryService,
            IReplacementService replacementService,
            IEventFeeConfigurationService eventFeeConfigurationService,
            ICompetitionEventService competitionEventService,
            ITeamService teamService,
            IRideResultService rideResultService,
            IFeeMaintenanceService feeMaintenanceService,
            IEventConfigurationService configurationService)
        {
            this.Title = "Contestant Event Maintenance";

            // The services live in get-only properties, so every workflow method below works
            // against the same instances the container supplied to this constructor.
            this.ContestantService = contestantService;
            this.ContestantEventService = contestantEventService;
            this.CompetitionService = competitionService;
            this.ReplacementService = replacementService;
            this.EventService = eventService;
            this.EventEntryService = eventEntryService;
            this.EventFeeConfigurationService = eventFeeConfigurationService;
            this.TeamService = teamService;
            this.RideResultService = rideResultService;
            this.FeeMaintenanceService = feeMaintenanceService;
            this.ConfigurationService = configurationService;
            this.CompetitionEventService = competitionEventService;
            // Contestant comes from the Caliburn.Micro IoC container, not from a constructor
            // parameter. LoadData later fills its Contestant and Events, which the SelectedEvent
            // setter, the save paths and the cancel paths all read.
            this.Contestant = IoC.Get<ContestantViewModel>();
            // While this is false, ShowAddTeam depends only on ShowPartner and TeamMemberCount;
            // CreateTeam sets it to true to hide the add-team step straight away, and Cancel and
            // ReplaceTurnout reset it.
            this._overrideShowAddTeam = false;
            this._unofficial = false;

            // All collections are created here so bound views and the Clear and AddRange calls
            // later never meet null; LoadTRPartners is the one place that swaps in a new Partners
            // instance instead of refilling it.
            this.Partners = new ObservableCollection<TRContestant>();
            this.RodeoEvents = new BindableCollection<CompetitionEvent>();
            this.Events = new List<Event>();
            this.EventEntryDisplayModels = new BindableCollection<EventEntryDisplayModel>();

            // Starting with no competition keeps ShowContestants false and makes
            // LoadContestantsForSelectedEvent return before touching any service.
            this.SelectedRodeoEvent = null;

            // AddComplete false means nothing has been saved yet, so Cancel and ClearNew will
            // delete the records listed in NewContestantEvents.
            this.AddComplete = false;

            // Every ContestantEvent added in this session, for the contestant or the partner, goes
            // into this list; the undo paths in Cancel and ClearNew work only from it.
            this.NewContestantEvents = new List<ContestantEvent>();

            this.AlertText = string.Empty;

            // When true, SaveEventEntry refuses a normal add and shows the replacement-only
            // message instead.
            this.isReplacement = false;

            // Find the parent window and set the chrome to none (no title bar close buttons etc.) as this will be presented as a modal from dialogs template.
            FrameworkElement parentElement = (FrameworkElement)this.Parent;
            // Each step casts Parent to FrameworkElement and climbs one level, so the loop stops
            // at the first Window found or at the top of the chain, where Parent is null.
            while (parentElement != null && !(parentElement is Window))
            {
                parentElement = (FrameworkElement)parentElement.Parent;
            }

            // A non-null element here can only be the Window the loop stopped on; when no Window
            // was found the window style is left as it was.
            if (parentElement != null && parentElement is Window)
            {
                ((Window)parentElement).WindowStyle = WindowStyle.None;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the ActiveRodeoId
        /// </summary>
        private int ActiveRodeoId
        {
            get
            {
                // Falls back to rodeo id 0 when ActiveRodeo is null, so the service calls below
                // receive 0 and nothing throws here.
                return this.ActiveRodeo?.RodeoId ?? 0;
            }
        }

        /// <summary>
        /// Gets the ContestantService
        /// </summary>
        private IContestantService ContestantService { get; }

        /// <summary>
        /// Gets the ContestantEventService
        /// </summary>
        private IContestantEventService ContestantEventService { get; }

        /// <summary>
        /// Gets the CompetitionService
        /// </summary>
        private ICompetitionService CompetitionService { get; }

        /// <summary>
        /// Gets the CompetitionEventService
        /// </summary>
        private ICompetitionEventService CompetitionEventService { get; }

        /// <summary>
        /// Gets the ReplacementService
        /// </summary>
        private IReplacementService ReplacementService { get; }

        /// <summary>
        /// Gets the EventFeeConfigurationService
        /// </summary>
        private IEventFeeConfigurationService EventFeeConfigurationService { get; }

        /// <summary>
        /// Gets the EventService
        /// </summary>
        private IEventService EventService { get; }

        /// <summary>
        /// Gets the EventEntryService
        /// </summary>
        private IEventEntryService EventEntryService { get; }

        /// <summary>
        /// Gets the TeamService
        /// </summary>
        private ITeamService TeamService { get; }

        /// <summary>
        /// Gets the RideResultService
        /// </summary>
        private IRideResultService RideResultService { get; }

        /// <summary>
        /// Gets the FeeMaintenanceService
        /// </summary>
        private IFeeMaintenanceService FeeMaintenanceService { get; }

        /// <summary>
        /// Gets the EventConfigService
        /// </summary>
        private IEventConfigurationService ConfigurationService { get; }

        /// <summary>
        /// Gets or sets a value indicating whether Gets the IsReplacement
        /// </summary>
        private bool isReplacement { get; set; }

        /// <summary>
        /// Gets or sets the CloseStatus
        /// </summary>
        public string CloseStatus { get; set; }

        /// <summary>
        /// Gets or sets the TeamMemberCount
        /// </summary>
        private int TeamMemberCount { get; set; }

        /// <summary>
        /// Gets or sets the Team
        /// </summary>
        public Team Team { get; set; }

        /// <summary>
        /// Gets or sets the Partners
        /// </summary>
        public ObservableCollection<TRContestant> Partners
        {
            get
            {
                return this._partners;
            }
            set
            {
                this._partners = value;
                // LoadTRPartners replaces the whole collection for the eligible-partner list, and
                // a binding that only watched the old instance would miss that, hence the explicit
                // notification.
                this.NotifyOfPropertyChange(nameof(this.Partners));
            }
        }

        /// <summary>
        /// Gets or sets the RodeoEvents
        /// </summary>
        public BindableCollection<CompetitionEvent> RodeoEvents
        {
            get { return this._rodeoEvents; }
            set
            {
                this._rodeoEvents = value;
                this.NotifyOfPropertyChange(nameof(this.RodeoEvents));
            }
        }

        /// <summary>
        /// Gets or sets the SelectedRodeoEvent
        /// </summary>
        public CompetitionEvent SelectedRodeoEvent
        {
            get
            {
                return this._selectedRodeoEvent;
            }
            set
            {
                // The field is stored before the flags are raised, so ShowContestants and
                // ShowCompetition read the new competition when the view re-queries them.
                this._selectedRodeoEvent = value;
                this.NotifyAllTheVariables();

                // A null value, as BackButton assigns, only refreshes the flags and hides the
                // list; only a real competition starts a reload of its entries.
                if (this._selectedRodeoEvent != null)
                {
                    // Reloads with issave false, so the user may be asked whether to continue if
                    // the contestant already has an entry in this go.
                    this.LoadContestantsForSelectedEvent();
                    // ContestantEvents is not in NotifyAllTheVariables, so it is raised on its own
                    // here.
                    this.NotifyOfPropertyChange(() => this.ContestantEvents);
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedPartner
        /// </summary>
        public TRContestant SelectedPartner
        {
            get
            {
                return this._selectedPartner;
            }
            set
            {
                this._selectedPartner = value;
                // Clearing this drops any team id that IsSaveValid recorded for a previous
                // partner; otherwise SaveEventEntry could hide the event entries of the wrong
                // team.
                this.SelectedPartnerTeamId = null;
                this.NotifyOfPropertyChange(nameof(this.SelectedPartner));
                // EnableAddTeam reads only SelectedPartner, so it is re-raised together with it.
                this.NotifyOfPropertyChange(() => this.EnableAddTeam);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedPartnerTeamId
        /// </summary>
        private int? SelectedPartnerTeamId { get; set; }

        /// <summary>
        /// Gets or sets the ContestantNumber
        /// </summary>
        public int ContestantNumber
        {
            get
            {
                return this._contestantNumber;
            }

            set
            {
                // A value of 0 or less makes CreateContestantEvent fetch the next free number; a
                // positive value is first checked against numbers already taken in the rodeo.
                this._contestantNumber = value;
                this.NotifyOfPropertyChange(nameof(this.ContestantNumber));
            }
        }

        /// <summary>
        /// Gets or sets the EnableContestantNumber
        /// </summary>
        public bool EnableContestantNumber
        {
            get
            {
                return this._enableContestantNumber;
            }

            set
            {
                // LoadData sets this to true only when it had to suggest a number itself; a number
                // supplied by the caller is shown locked.
                this._enableContestantNumber = value;
                this.NotifyOfPropertyChange(nameof(this.EnableContestantNumber));
            }
        }

        /// <summary>
        /// Gets or sets the Events
        /// </summary>
        public List<Event> Events
        {
            get
            {
                return this._events;
            }
            set
            {
                // LoadData fills this with the rodeo's events, filtered to the contestant's
                // organization.
                this._events = value;
                this.NotifyOfPropertyChange(nameof(this.Events));
            }
        }

        /// <summary>
        /// Gets or sets the SelectedEvent
        /// </summary>
        public Event SelectedEvent
        {
            get { return this._selectedEvent; }
            set
            {
                this._selectedEvent = value;
                // Each new selection clears the previous alert and hides the update button, so
                // messages about the last event do not carry over.
                this.AlertText = string.Empty;
                this.ShowUpdateButton = false;
                if (this._selectedEvent != null)
                {
                    if (this.ContestantEvents != null)
                    {
                        // Picks this contestant's existing ContestantEvent for the chosen event,
                        // or null if they have none; Unofficial, EnableOfficial and
                        // UpdateUnofficial read this cached record.
                        this._selectedContestantEvent =
                            this.ContestantEvents.Where(x => x.EventId == this._selectedEvent.EventId)
                                .FirstOrDefault();
                    }

                    // Contestant.Events is the comma-joined text built in GetContestantEvents and
                    // SaveEventEntry, so Contains is a substring test: the event's Code only has
                    // to appear somewhere in that text.
                    if (this.Contestant.Events.Contains(this.SelectedEvent.Code))
                    {
                        // For an event the contestant already holds, the unofficial flag is read
                        // from the service, not taken from the cached record.
                        this._unofficial = this.ContestantEventService.IsUnofficial(this.RodeoId, this.Contestant.Contestant.MemberId, this.SelectedEvent.EventId);
                        // If the contestant is already in every long go of this event there is
                        // nothing left to enter. Cancel is started, the backing field is cleared
                        // without going through this setter again, and the alert explains why.
                        if (EventEntryService.IsContestantInAllLongGos(this.RodeoId, this.Contestant.Contestant.MemberId, this._selectedEvent.EventId))
                        {
                            this.Cancel();
                            this._selectedEvent = null;
                            this.AlertText = "Contestant already entered into this event for all long gos.";
                            this.AlertTextStyle = "HeaderDetailDanger";
                        }
                        else
                        {
                            // Otherwise the competitions are reloaded with eventChanged true,
                            // which also deletes any contestant events this session created for an
                            // earlier pick.
                            this.LoadEventsForSelectedEventType(true);
                        }
                    }
                    else if ((this.Contestant.Events.Contains("TRHL") && this.SelectedEvent.Code == "TRHD")
                        || (this.Contestant.Events.Contains("TRHD") && this.SelectedEvent.Code == "TRHL"))
                    {
                        // Holding either TRHL or TRHD and choosing the other one is refused. The
                        // flag is true if either of the two records is marked unofficial.
                        this._unofficial = this.ContestantEventService.IsUnofficial(this.RodeoId, this.Contestant.Contestant.MemberId, EventIds.TRHL) ||
                            this.ContestantEventService.IsUnofficial(RodeoId, this.Contestant.Contestant.MemberId, EventIds.TRHD);
                        this.Cancel();
                        this._selectedEvent = null;
                        this.AlertText = "Contestant is already entered as a team roper.";
                        this.AlertTextStyle = "HeaderDetailDanger";
                    }
                    else
                    {
                        // The event is not yet held, so its competitions load at once. The
                        // unofficial flag then comes from the cached record when there is one, and
                        // is false otherwise.
                        this.LoadEventsForSelectedEventType(true);
                        if (this._selectedContestantEvent != null)
                        {
                            this._unofficial = this._selectedContestantEvent.Unofficial
                                .HasValue
                                ? this._selectedContestantEvent.Unofficial.Value
                                : false;
                        }
                        else
                        {
                            this._unofficial = false;
                        }
                    }
                }

                // The entry list always empties here because its rows belonged to the previous
                // event's competition. NotifyAllTheVariables then refreshes every flag, including
                // the step captions that depend on the event code.
                this.EventEntryDisplayModels.Clear();
                this.NotifyAllTheVariables();
            }
        }

        /// <summary>
        /// Gets or sets the NewContestantEvents
        /// </summary>
        public List<ContestantEvent> NewContestantEvents { get; set; }

        /// <summary>
        /// Gets or sets the MemberId
        /// </summary>
        public int MemberId
        {
            get { return this._memberId; }
            set
            {
                // Set by the caller before LoadData; LoadData replaces it with the new member's id
                // when it imports a member from MemberMasteridId.
                this._memberId = value;
                this.NotifyOfPropertyChange(nameof(this.MemberId));
            }
        }

        /// <summary>
        /// Gets or sets the MemberMasteridId
        /// </summary>
        public int MemberMasteridId
        {
            get { return this._memberMasterId; }
            set
            {
                // A positive value tells LoadData to import that master record as a member of the
                // active rodeo; LoadData resets it to 0 afterwards so a second LoadData does not
                // import it again.
                this._memberMasterId = value;
                this.NotifyOfPropertyChange(nameof(this.MemberMasteridId));
            }
        }

        /// <summary>
        /// Gets or sets the Contestant
        /// </summary>
        public ContestantViewModel Contestant
        {
            get { return this._contestant; }
            set
            {
                this._contestant = value;
                this.NotifyOfPropertyChange(nameof(this.Contestant));
            }
        }

        /// <summary>
        /// Gets or sets the ContestantEvents
        /// </summary>
        public List<ContestantEvent> ContestantEvents
        {
            get
            {
                return this._contestantEvents;
            }
            set
            {
                this._contestantEvents = value;
                // ShowPartner, ShowAddToRodeo, ShowCompetition and ShowContestants all read this
                // list, so replacing it re-raises every derived flag.
                this.NotifyAllTheVariables();
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowPartner
        /// </summary>
        public bool ShowPartner
        {
            get
            {
                // Returns false when no event is chosen, which also guards the SelectedEvent
                // dereferences below.
                if (this.SelectedEvent == null ||
                    (this.SelectedEvent.EventId == EventIds.TRHL && this.SelectedEvent.EventId == EventIds.TRHD))
                {
                    return false;
                }

                // True only when the selected event is TRHL or TRHD and the contestant already has
                // a ContestantEvent for it. For example, a contestant holding TRHD with TRHD
                // selected gets the partner step; the same contestant with no record yet does not,
                // because AddToRodeo has not run.
                return this.SelectedEvent != null && this.ContestantEvents != null &&
                       this.ContestantEvents.Any(x => x.EventId == this.SelectedEvent.EventId) &&
                       (this.SelectedEvent.EventId == EventIds.TRHL || this.SelectedEvent.EventId == EventIds.TRHD);
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowAddToRodeo
        /// </summary>
        public bool ShowAddToRodeo
        {
            get
            {
                // With no event chosen there is nothing to add, and this return also protects the
                // SelectedEvent dereferences below.
                if (this.SelectedEvent == null)
                {
                    return false;
                }

                if (this.ContestantEvents != null)
                {
                    // Holding one of TRHL or TRHD while the other is selected hides the add
                    // button, which matches the refusal in the SelectedEvent setter.
                    if (this.ContestantEvents.Any(x => x.EventId == EventIds.TRHL) && this.SelectedEvent.EventId == EventIds.TRHD
                        || this.ContestantEvents.Any(x => x.EventId == EventIds.TRHD) && this.SelectedEvent.EventId == EventIds.TRHL)
                    {
                        return false;
                    }
                }

                // && binds tighter than ||, so this reads as (event chosen and no list loaded) or
                // (list loaded and no record for the selected event). Example: the list holds a
                // record only for event A and event B is selected, so the button shows.
                return this.SelectedEvent != null && this.ContestantEvents == null ||
                       (this.ContestantEvents != null && !this.ContestantEvents.Any(x => x.EventId == this.SelectedEvent.EventId));
            }
        }

        /// <summary>
        /// Gets a value indicating whether EnableUnlink
        /// </summary>
        public bool EnableUnlink
        {
            get
            {
                // A team, a visible partner step and a chosen partner are all required before
                // TeamService is asked, so in most dialog states no service call is made.
                if (this.Team == null || !this.ShowPartner || this.SelectedPartner == null)
                {
                    return false;
                }

                // Whether an existing team may be split in the active rodeo is left to
                // TeamService.AllowUnlink.
                return this.TeamService.AllowUnlink(this.ActiveRodeoId, this.Team);
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowAddTeam
        /// </summary>
        public bool ShowAddTeam
        {
            get
            {
                if (!this.ShowPartner)
                {
                    return false;
                }
                else
                {
                    // The getter also sets PartnerText as a side effect: with two members the team
                    // is already formed, so the list caption switches to the single selected
                    // partner.
                    if (this.TeamMemberCount >= 2)
                    {
                        this.PartnerText = "Selected Partner";
                    }
                    else
                    {
                        this.PartnerText = "Potential Partners";
                    }

                    // The add-team step shows only while the team has fewer than two members and
                    // CreateTeam has not set the override. Example: a count of 1 with the override
                    // false gives true; after CreateTeam it gives false.
                    return this._overrideShowAddTeam ? false : this.TeamMemberCount < 2;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether EnableEvents
        /// </summary>
        public bool EnableEvents
        {
            get
            {
                // The event list is locked while the partner step is active, so the event cannot
                // change partway through forming a team.
                return !this.ShowPartner;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowEvents
        /// </summary>
        public bool ShowEvents
        {
            get
            {
                // The event list stays visible until a held event is picked, and again whenever
                // the add-to-rodeo or partner step is showing.
                return this.SelectedEvent == null || this.ShowAddToRodeo || this.ShowPartner;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowCompetition
        /// </summary>
        public bool ShowCompetition
        {
            get
            {
                if (this.SelectedEvent == null)
                {
                    return false;
                }

                // ShowContestants has the same conditions plus a chosen competition, so the two
                // flags are exclusive. This step shows exactly while the contestant holds the
                // event, the team step is finished and no competition is selected yet.
                return !this.ShowAddTeam && this.ContestantEvents != null &&
                       this.ContestantEvents.Any(x => x.EventId == this.SelectedEvent.EventId) &&
                       this.ShowContestants == false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowContestants
        /// </summary>
        public bool ShowContestants
        {
            get
            {
                if (this.SelectedEvent == null)
                {
                    return false;
                }

                // The entry list shows once a competition is chosen for an event the contestant
                // holds and no team step is pending.
                return !this.ShowAddTeam && this.ContestantEvents != null &&
                       this.ContestantEvents.Any(x => x.EventId == this.SelectedEvent.EventId) &&
                       this.SelectedRodeoEvent != null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowReplacements
        /// </summary>
        public bool ShowReplacements
        {
            get
            {
                return this._showReplacements;
            }
            set
            {
                // The equality guard stops the binding from reloading on an unchanged value. A
                // real change reloads the partner list because GetEligibleTeammateEntries takes
                // this flag as a filter.
                if (value != this._showReplacements)
                {
                    this._showReplacements = value;
                    this.LoadTRPartners();
                    this.NotifyOfPropertyChange(nameof(this.ShowReplacements));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Unofficial
        /// </summary>
        public bool Unofficial
        {
            get
            {
                return this._unofficial;
            }
            set
            {
                // Only a real change counts. For an event the contestant already holds it reveals
                // the update button, and the service is written only when UpdateUnofficial runs;
                // for a new event the value goes into CreateContestantEvent's Unofficial field.
                if (value != this._unofficial)
                {
                    this._unofficial = value;
                    if (this._selectedContestantEvent != null)
                    {
                        this.ShowUpdateButton = true;
                    }

                    this.NotifyOfPropertyChange(nameof(this.Unofficial));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether EnableOfficial
        /// </summary>
        public bool EnableOfficial
        {
            get
            {
                // True as soon as any event is selected; the cached contestant record matters only
                // when no event is selected.
                if (this._selectedEvent != null || this._selectedContestantEvent != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowUpdateButton
        /// </summary>
        public bool ShowUpdateButton
        {
            get
            {
                return this._showUpdateButton;
            }
            set
            {
                if (value != this._showUpdateButton)
                {
                    this._showUpdateButton = value;
                    this.NotifyOfPropertyChange(nameof(this.ShowUpdateButton));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowAllContestants
        /// </summary>
        public bool ShowAllContestants
        {
            get
            {
                return this._showAllContestants;
            }
            set
            {
                // ShowAllContestants is another filter passed to GetEligibleTeammateEntries, so a
                // real change reloads the partner list while IsLoading is raised.
                if (value != this._showAllContestants)
                {
                    this._showAllContestants = value;
                    this.IsLoading = true;
                    this.LoadTRPartners();
                    this.NotifyOfPropertyChange(nameof(this.ShowAllContestants));
                    this.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether EnableAddTeam
        /// </summary>
        public bool EnableAddTeam
        {
            get
            {
                return this.SelectedPartner != null;
            }
        }

        /// <summary>
        /// Gets or sets the PartnerText
        /// </summary>
        public string PartnerText
        {
            get
            {
                return this._partnerText;
            }
            set
            {
                this._partnerText = value;
                this.NotifyOfPropertyChange(nameof(this.PartnerText));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsLoading
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                this.NotifyOfPropertyChange(nameof(this.IsLoading));
            }
        }

        /// <summary>
        /// Gets the ChooseEventText
        /// </summary>
        public string ChooseEventText
        {
            // Team events insert the partner step, so their captions count 4 steps while other
            // events count 3.
            get
            {
                if (this.SelectedEvent == null)
                {
                    return "1/3: Available Events";
                }
                else if (this.SelectedEvent.Code == "TRHL" || this.SelectedEvent.Code == "TRHD")
                {
                    return "1/4: Available Events";
                }
                else
                {
                    return "1/3: Available Events";
                }
            }
        }

        /// <summary>
        /// Gets the ChooseCompetitionText
        /// </summary>
        public string ChooseCompetitionText
        {
            // For TRHL and TRHD the competition becomes step 3 of 4, after the partner step.
            get
            {
                if (this.SelectedEvent == null)
                {
                    return "2/3: Competition";
                }
                else if (this.SelectedEvent.Code == "TRHL" || this.SelectedEvent.Code == "TRHD")
                {
                    return "3/4: Competition";
                }
                else
                {
                    return "2/3: Competition";
                }
            }
        }

        /// <summary>
        /// Gets the ChoosePositionText
        /// </summary>
        public string ChoosePositionText
        {
            // The contestant list is always the final step: 4 of 4 for TRHL and TRHD, 3 of 3
            // otherwise.
            get
            {
                if (this.SelectedEvent == null)
                {
                    return "3/3: Contestant List";
                }
                else if (this.SelectedEvent.Code == "TRHL" || this.SelectedEvent.Code == "TRHD")
                {
                    return "4/4: Contestant List";
                }
                else
                {
                    return "3/3: Contestant List";
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AddComplete
        /// </summary>
        public bool AddComplete
        {
            get
            {
                return this._addComplete;
            }
            set
            {
                // CancelButtonText depends on AddComplete, so both are raised together. Once
                // AddComplete is true, Cancel keeps the saved records and deletes only
                // replacements.
                if (this._addComplete != value)
                {
                    this._addComplete = value;
                    this.NotifyOfPropertyChange(nameof(this.AddComplete));
                    this.NotifyOfPropertyChange(() => this.CancelButtonText);
                }
            }
        }

        /// <summary>
        /// Gets the CancelButtonText
        /// </summary>
        public string CancelButtonText
        {
            get
            {
                // Reads "Cancel" only while nothing is saved and the add button is visible,
                // because that is when leaving undoes work; in every other state it reads "Exit".
                return (!this.AddComplete && this.ShowAddToRodeo) ? "Cancel" : "Exit";
            }
        }

        /// <summary>
        /// Gets the BeforeText
        /// </summary>
        public string BeforeText
        {
            get
            {
                // An empty list has no neighbour entry, so the button reads "Add Contestant";
                // SaveEventEntry treats a before-add on an empty list as the first entry.
                return !this.EventEntryDisplayModels.Any() ? "Add Contestant" : "Before Contestant";
            }
        }

        /// <summary>
        /// Gets or sets the AlertText
        /// </summary>
        public string AlertText
        {
            get
            {
                return this._alertText;
            }
            set
            {
                this._alertText = value;
                this.NotifyOfPropertyChange(nameof(this.AlertText));
            }
        }

        /// <summary>
        /// Gets the AlertTextStyle
        /// </summary>
        public string AlertTextStyle
        {
            get
            {
                return this._alertTextStyle;
            }
            set
            {
                this._alertTextStyle = value;
                this.NotifyOfPropertyChange(nameof(this.AlertTextStyle));
            }
        }

        /// <summary>
        /// Gets or sets the EventEntryDisplayModels
        /// </summary>
        public BindableCollection<EventEntryDisplayModel> EventEntryDisplayModels { get; set; }

        /// <summary>
        /// Gets or sets the SelectedEventEntry
        /// </summary>
        public EventEntry SelectedEventEntry { get; set; }

        /// <summary>
        /// Gets or sets the PartnerEventEntry
        /// </summary>
        public EventEntry PartnerEventEntry { get; set; }

        /// <summary>
        /// Gets or sets the SelectedEventEntryDisplayModel
        /// </summary>
        public EventEntryDisplayModel SelectedEventEntryDisplayModel
        {
            get
            {
                return this._selectedEventEntryDM;
            }
            set
            {
                // Copies the row's entry and its partner entry into the properties the save and
                // replace paths read. A null selection keeps the previous values.
                this._selectedEventEntryDM = value;
                if (this._selectedEventEntryDM != null)
                {
                    this.SelectedEventEntry = this._selectedEventEntryDM.EventEntry;
                    this.PartnerEventEntry = this._selectedEventEntryDM.PartnerEventEntry;
                }

                // TurnoutSelected, ReplaceTurnoutText and EnableUnlink are computed from the
                // entries just copied, so they are raised after the copy.
                this.NotifyOfPropertyChange(() => this.TurnoutSelected);
                this.NotifyOfPropertyChange(() => this.NotTurnoutSelected);
                this.NotifyOfPropertyChange(() => this.ReplaceTurnoutText);
                this.NotifyOfPropertyChange(() => this.EnableUnlink);
                this.NotifyOfPropertyChange(nameof(this.SelectedEventEntryDisplayModel));
            }
        }

        /// <summary>
        /// Gets a value indicating whether Gets the TurnoutSelected
        /// </summary>
        public bool TurnoutSelected
        {
            get
            {
                bool bothSelected = false;
                // For team events, a row whose two entries both carry a turnout code gives false
                // at once.
                if (this.ShowPartner)
                {
                    bothSelected = bothSelected || (this.PartnerEventEntry?.TurnoutCodeId != null || this.PartnerEventEntry?.OldMemberId != null);
                    if (this.SelectedEventEntry?.TurnoutCodeId != null && this.PartnerEventEntry?.TurnoutCodeId != null)
                    {
                        return false;
                    }
                }

                // Returns true when the selected entry is not in a TRHL or TRHD competition, or
                // has neither a turnout code nor an OldMemberId; with no selected entry the first
                // test is also true. Example: a TRHL entry with a turnout code gives false, so
                // NotTurnoutSelected becomes true.
                if (!(this.SelectedEventEntry?.CompetitionEvent?.EventId == EventIds.TRHL ||
                     this.SelectedEventEntry?.CompetitionEvent?.EventId == EventIds.TRHD) ||
                     (this.SelectedEventEntry?.TurnoutCodeId == null && this.SelectedEventEntry?.OldMemberId == null)||
                     (this.SelectedEventEntry?.CompetitionEvent?.EventId == EventIds.TRHL &&
                     this.SelectedEventEntry?.CompetitionEvent?.EventId == EventIds.TRHD))
                {
                    return true;
                }
                else if (this.SelectedEventEntry?.CompetitionEvent?.EventId == EventIds.TRHL &&
                    this.SelectedEventEntry?.CompetitionEvent?.EventId == EventIds.TRHD)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Gets the NotTurnoutSelected
        /// </summary>
        public bool NotTurnoutSelected
        {
            get
            {
                return !this.TurnoutSelected;
            }
        }

        /// <summary>
        /// Gets the ReplaceTurnoutText
        /// </summary>
        public string ReplaceTurnoutText
        {
            get
            {
                // An entry that already records a replaced member in OldMemberId offers to undo
                // it; any other entry offers a replacement.
                return this.SelectedEventEntry?.OldMemberId != null ? "Undo Replacement" : "Replace TR Turnout";
            }
        }

        /// <summary>
        /// The UnlinkTeam
        /// </summary>
        public async void UnlinkTeam()
        {
            // The team is read before anything is removed, so its TeamId is still there for the
            // later deletions and log lines.
            Team team = this.TeamService.GetTeamForMember(this.ActiveRodeoId, this.Contestant.Contestant.MemberId, false);

            // The contestant is removed first, then the partner, then every event entry of the
            // team in the active rodeo, and finally the team row itself.
            await this.TeamService.RemoveTeamMember(this.Contestant.Contestant.MemberId);
            LoggerService.Instance.Log(
                LogLevel.Info,
                LogTaskType.Software,
                $"Removed memmber {this.Contestant.Contestant.MemberId} from team {team.TeamId}.",
                "ContestantEventView",
                "UnlinkTeam",
                team);
            await this.TeamService.RemoveTeamMember(this.SelectedPartner.Member.MemberId);
            LoggerService.Instance.Log(
                LogLevel.Info,
                LogTaskType.Software,
                $"Removed partner memmber {this.SelectedPartner.Member.MemberId} from team {team.TeamId}.",
                "ContestantEventView",
                "UnlinkTeam",
                team);
            // The team's event entries are removed before the team, so no entry is left referring
            // to a deleted team.
            await this.EventEntryService.DeleteEventEntriesForTeam(this.ActiveRodeoId, team.TeamId);
            LoggerService.Instance.Log(
                LogLevel.Info,
                LogTaskType.Software,
                $"Removed event entries that matched team {team.TeamId} and rodeo {this.ActiveRodeoId}.",
                "ContestantEventView",
                "UnlinkTeam",
                team);
            await this.TeamService.RemoveTeam(team);
            LoggerService.Instance.Log(
                LogLevel.Info,
                LogTaskType.Software,
                $"Removed team {team.TeamId}.",
                "ContestantEventView",
                "UnlinkTeam",
                team);

            // Only the derived flags are refreshed here; the Team property and the partner list
            // are not reloaded.
            this.NotifyAllTheVariables();
        }

        /// <summary>
        /// The CreateTeam
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task CreateTeam()
        {
            // isHeader is true when the contestant holds TRHD, and the partner is then given TRHL;
            // otherwise the partner is given TRHD.
            bool isHeader = this.ContestantEvents.Any(x => x.EventId == EventIds.TRHD);
            List<ContestantEvent> partner = await this.ContestantEventService.GetEventsForContestant(
                this.ActiveRodeoId,
                this.SelectedPartner.Member.MemberId);

            if (!partner.Any(e => e.EventId == EventIds.TRHL || e.EventId == EventIds.TRHD))
            {
                // partner does not have header or heeler
                int contestantNum = 0;
                // The partner keeps the contestant number from their first existing record; when
                // they have none it stays 0, and CreatePartnerContestantEvent then fetches the
                // next free number.
                if (partner.Any())
                {
                    contestantNum = partner.First().ContestantNumber; //grab the existing ContestantEvent number
                }
                await this.CreatePartnerContestantEvent(contestantNum, isHeader ? EventIds.TRHL : EventIds.TRHD);
            }

            // The override hides the add-team step at once, even though TeamMemberCount is not
            // refreshed here.
            this._overrideShowAddTeam = true;
            this.NotifyAllTheVariables();
            // eventChanged is false, so ClearNew does not run and the partner record just created
            // is kept.
            this.LoadEventsForSelectedEventType(false);
        }

        /// <summary>
        /// Add a CompetitionEvent to the selected Rodeo.
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task AddToRodeo()
        {
            // The contestant's record for the selected event is created only if it is missing,
            // using the number shown in ContestantNumber.
            if (!await this.HasContestantEvent())
            {
                await this.CreateContestantEvent();
            }

            // Reloads the contestant's records; assigning them through ContestantEvents raises the
            // flags again, which is how ShowPartner becomes true for team events.
            this.GetContestantEvents();

            // Both lists are emptied so the next step starts without rows from an earlier choice.
            this.RodeoEvents.Clear();
            this.EventEntryDisplayModels.Clear();
            this.NotifyAllTheVariables();

            // Non-team events load their competitions now; team events wait for CreateTeam, which
            // loads them after the partner is set.
            if (!this.ShowPartner)
            {
                this.LoadEventsForSelectedEventType(false);
            }

            // Team events continue to the partner step, so the partner list is loaded.
            if (this.SelectedEvent.EventId == EventIds.TRHL || this.SelectedEvent.EventId == EventIds.TRHD)
            {
                this.LoadTRPartners();
            }
        }

        /// <summary>
        /// Get the ContestantEvents
        /// </summary>
        private async void GetContestantEvents()
        {
            var contestantEvents = await this.ContestantEventService.GetEventsForContestant(this.ActiveRodeoId, this.MemberId);
            // Builds the comma-separated text of event ids that the SelectedEvent setter searches
            // with Contains.
            this.Contestant.Events = string.Join(", ", contestantEvents.Select(e => e.EventId.ToString()));
            // Assigned through the property, so every derived flag is raised after the reload.
            this.ContestantEvents = contestantEvents;
        }

        /// <summary>
        /// Validate to save
        /// </summary>
        /// <param name="isReplacement">The isReplacement</param>
        /// <param name="isFirst">The isFirst</param>
        /// <returns><see cref="Task{bool}"/></returns>
        private async Task<bool> IsSaveValid(bool isReplacement, bool isFirst)
        {
            // Checks run in dialog order: event, then competition, then neighbour entry. Each
            // failure shows a message naming the missing choice.
            if (this.SelectedEvent == null)
            {
                this.ShowNotSelectedMessage("Contestant Event");
                return false;
            }

            if (this.SelectedRodeoEvent == null)
            {
                this.ShowNotSelectedMessage("Competition");
                return false;
            }

            // isFirst lets the very first entry of an empty list pass without a neighbour entry.
            if (this.SelectedEventEntry == null && !isFirst)
            {
                this.ShowNotSelectedMessage("Contestant");
                return false;
            }

            // IsInEvent covers both the partner's team entries and the contestant's entries in the
            // same go.
            if (await this.IsInEvent())
            {
                // For a new team entry the message names the partner; replacements skip both
                // refusals and go on to the team checks below.
                if (this.ShowPartner && !isReplacement)
                {
                    this.AddMessage(
                        MessageType.Error,
                        "Cannot Add Contestant",
                        $"{this.SelectedPartner.Member.GetGivenName()} is already entered in {this.SelectedEvent.EventId} for this Go Number.");
                    return false;
                }

                if (!isReplacement)
                {
                    this.AddMessage(
                        MessageType.Error,
                        "Cannot Add Contestant",
                        $"{this.Contestant.Contestant.GetGivenName()} is already entered in {this.SelectedEvent.EventId} for this Go Number.");
                    return false;
                }
            }

            if (this.ShowPartner & isReplacement)
            {
                // For a team replacement the partner's existing team is looked up; if they have no
                // team, the save can proceed.
                Team team = this.TeamService.GetTeamForMember(this.ActiveRodeoId, this.SelectedPartner.Member.MemberId, true);
                if (team == null)
                {
                    return true;
                }

                // Finds the partner's teammate, meaning the team member whose id differs from the
                // partner's.
                var teamMember = team.Members.Where(w => w.MemberId != this.SelectedPartner.Member.MemberId).FirstOrDefault();
                // If that teammate is not turned out, the partner is in a working team and the
                // save is refused; if the teammate is turned out, the user must confirm that the
                // old team will be replaced.
                if (!await this.EventEntryService.IsContestantTurnedOut(this.ActiveRodeoId, teamMember.MemberId, teamMember.EventId))
                {
                    this.AddMessage(
                        MessageType.Error,
                        "Cannot Add Contestant",
                        $"Contestant {this.Contestant.Contestant.GetGivenName()} is already entered in a valid team.");
                    return false;
                }
                else if (!this.AskYesNoQuestion("Team Replacement", $"The member is already in a team with a team member turned out.  The previous team will be removed and a new team created at the selected location.  Proceed?", 200, 200))
                {
                    return false;
                }

                // The old team id is stored so that SaveEventEntry hides that team's event entries
                // on its next run.
                this.SelectedPartnerTeamId = teamMember.TeamId;
            }

            return true;
        }

        /// <summary>
        /// The SaveEventEntry
        /// </summary>
        /// <param name="isBefore">The isBefore<see cref="bool"/></param>
        /// <returns><see cref="Task"/></returns>
        public async Task SaveEventEntry(bool isBefore)
        {
            string title = string.Empty;
            string message = string.Empty;

            // While isReplacement is set, a normal add is refused and the user is sent to the
            // replacement flow.
            if (this.isReplacement)
            {
                title = "Replacement Only.";
                message = $"This is a replacement. Select the correct replacement team on this list to continue.";
                this.ShowMessage(title, message);
                return;
            }

            // Only a before-add on an empty list counts as the first entry; an after-add on an
            // empty list still needs a selected entry and fails validation.
            bool isFirst = isBefore && !this.EventEntryDisplayModels.Any();
            if (!await this.IsSaveValid(false, isFirst))
            {
                return;
            }

            // The partner's former team, recorded by IsSaveValid, has its event entries hidden
            // before the new entry is written.
            if (this.SelectedPartnerTeamId.HasValue)
            {
                this.EventEntryService.HideTeamEventEntries(this.ActiveRodeoId, this.SelectedPartnerTeamId.Value);
            }

            // The contestant's record for the event is created if still missing, for example when
            // AddToRodeo was skipped.
            if (!await this.HasContestantEvent())
            {
                await this.CreateContestantEvent();
            }

            // The partner gets a record for the other side of the team pairing: a TRHD competition
            // gives TRHL, and anything else gives TRHD.
            if (this.ShowPartner)
            {
                await this.CheckAndCreateContestantEvent(this.SelectedPartner.Member.MemberId,
                    ((this.SelectedRodeoEvent.EventId == EventIds.TRHD) ? EventIds.TRHL : EventIds.TRHD));
            }

            // Positions default to 1 and 1 for the first entry of an empty list.
            var position = 1;
            var goposition = 1;
            if (this.SelectedEventEntry != null)
            {
                // Example: a selected entry at competition position 4 and go position 2 gives 4
                // and 2 when adding before it, or 5 and 3 when adding after it;
                // ReorderEntriesOnAdd is then given the new entry at those positions.
                position = isBefore
                    ? this.SelectedEventEntry.CompetitionPosition
                    : this.SelectedEventEntry.CompetitionPosition + 1;
                goposition = isBefore
                    ? this.SelectedEventEntry.GoPosition
                    : this.SelectedEventEntry.GoPosition + 1;
            }

            // A team is looked up only for TRHD and TRHL competitions; entries in other events are
            // saved with a null TeamId.
            var team = (this.SelectedRodeoEvent.EventId == EventIds.TRHD ||
                        this.SelectedRodeoEvent.EventId == EventIds.TRHL)
                ? this.TeamService.GetTeamForMember(this.ActiveRodeoId, this.MemberId)
                : null;
            int? teamId = team?.TeamId;
            // With a partner step and no existing team, ReplacementService creates one, and it is
            // linked to the partner's old team id, or to 0 when there is none.
            if (team == null && this.ShowPartner)
            {
                // Create invalid team
                try
                {
                    var member =
                        await this.ReplacementService.CreateTeam(this.MemberId, this.SelectedRodeoEvent.EventId,
                            this.SelectedPartner.Member.MemberId, this.ActiveRodeoId);
                    teamId = member.TeamId;
                    await this.TeamService.UpdateTeamReplacements(teamId ?? 0, this.SelectedPartnerTeamId ?? 0);
                    LoggerService.Instance.Audit($"Creating new team with member {this.MemberId} and member {this.SelectedPartner.Member.MemberId}", null, this.ActiveRodeoId);
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed. If CreateTeam itself throws, teamId stays
                    // null and the entry below is saved without a team.
                    LoggerService.Instance.Error(ex, $"Error creating team: {ex.Message}", this.ActiveRodeoId);
                }
            }

            // Item1 and Item2 are used as the current highest go and competition positions.
            // Original positions are set to one past them, whatever the insert point. Example:
            // maxima of 7 and 12 give original go 8 and original competition 13.
            var orgPos = await this.EventEntryService.GetMaxPositions(this.SelectedRodeoEvent);

            var entry = new EventEntry
            {
                CompetitionEventId = this.SelectedRodeoEvent.CompetitionEventId,
                OriginalCompetitionEventId = this.SelectedRodeoEvent.CompetitionEventId,
                MemberId = this.MemberId,
                CompetitionPosition = position,
                OriginalCompetitionPosition = orgPos.Item2 + 1,
                OriginalGoPosition = orgPos.Item1 + 1,
                GoPosition = goposition,
                RodeoId = this.ActiveRodeoId,
                IsFeatured = false,
                TeamId = teamId
            };
            // The returned entry is used from here on, for its id and its competition.
            entry = await this.EventEntryService.AddEventEntry(entry, this.ActiveRodeoId, true, false);

            // Reordering is given the new entry's id and its requested positions within its
            // competition.
            await this.EventEntryService.ReorderEntriesOnAdd(entry.RodeoId, entry.CompetitionEventId.Value, new List<int> { entry.EventEntryId }, entry.CompetitionPosition, entry.GoPosition);

            // Slack competitions skip team fees in CreateFees.
            var isSlack = entry.CompetitionEvent.Competition.CompetitionType == CompetitionType.Slack;
            // Fee rows are created for the event first; AddFees then records any appearance amount
            // and updates the contestant's fee total.
            await this.CreateFees(this.SelectedEvent.EventId, this.MemberId, isSlack);
            await this.AddFees(entry);

            LoggerService.Instance.Log(
                LogLevel.Info,
                LogTaskType.Software,
                $"Added Event Entry for CompetitionEvent {this.SelectedRodeoEvent.CompetitionEventId} and MemberId {this.MemberId}.",
                "ContestantEventView",
                "SaveEventEntry",
                entry);

            // AddComplete is set before the partner's entry is written, so Cancel from here on
            // keeps the saved records and only deletes replacements.
            this.AddComplete = true;
            if (this.ShowPartner)
            {
                // Add the team entry
                var partnerCompetitionEvent =
                    await this.CompetitionEventService.GetChildCompetitionEventsAsync(this.ActiveRodeoId,
                        this.SelectedRodeoEvent);
                // The partner's competition is the first child competition event whose id differs
                // from the selected one; null if there is none.
                int? partnerCompEvtId = partnerCompetitionEvent
                    .FirstOrDefault(x => x.CompetitionEventId != this.SelectedRodeoEvent.CompetitionEventId)
                    ?.CompetitionEventId;
                // Looks for an existing entry of the partner in that competition, passing the
                // selected competition id in the exclusion list.
                var partnerEventEntry = await this.EventEntryService.GetPreviousEventEntry(
                    partnerCompetitionEvent.FirstOrDefault(
                        x => x.CompetitionEventId != this.SelectedRodeoEvent.CompetitionEventId),
                    this.SelectedPartner.Member.MemberId,
                    new List<int> { this.SelectedRodeoEvent.CompetitionEventId });

                // With no existing partner entry, a new one mirrors the contestant's positions,
                // original positions and team, and gets its own fees for the partner's event.
                if (partnerEventEntry == null)
                {
                    var partner = new EventEntry
                    {
                        CompetitionEventId = partnerCompEvtId,
                        OriginalCompetitionEventId = partnerCompetitionEvent
                            .FirstOrDefault(
                                x => x.CompetitionEventId != this.SelectedRodeoEvent.CompetitionEventId)
                            ?.CompetitionEventId,
                        OriginalCompetitionPosition = entry.OriginalCompetitionPosition,
                        OriginalGoPosition = entry.OriginalGoPosition,
                        MemberId = this.SelectedPartner.Member.MemberId,
                        CompetitionPosition = position,
                        GoPosition = goposition,
                        RodeoId = this.ActiveRodeoId,
                        IsFeatured = false,
                        TeamId = teamId
                    };
                    partner = await this.EventEntryService.AddEventEntry(partner, this.ActiveRodeoId, true, false);

                    await this.EventEntryService.ReorderEntriesOnAdd(
                        partner.RodeoId,
                        partner.CompetitionEventId.Value,
                        new List<int> { partner.EventEntryId },
                        partner.CompetitionPosition,
                        partner.GoPosition);

                    await this.CreateFees(
                        (partnerCompetitionEvent.FirstOrDefault(
                            x => x.CompetitionEventId != this.SelectedRodeoEvent.CompetitionEventId)?.EventId).Value,
                        partner.MemberId.Value,
                        isSlack);
                    await this.AddFees(partner);

                    LoggerService.Instance.Log(
                        LogLevel.Info,
                        LogTaskType.Software,
                        $"Added Partner Event Entry for CompetitionEvent {this.SelectedRodeoEvent.CompetitionEventId} and MemberId {this.MemberId}.",
                        "ContestantEventView",
                        "SaveEventEntry",
                        entry);
                }
                else
                {
                    // An existing partner entry is moved to the contestant's positions,
                    // competition and team instead of being duplicated; no fees are added on this
                    // path.
                    partnerEventEntry.CompetitionPosition = entry.CompetitionPosition;
                    partnerEventEntry.GoPosition = entry.GoPosition;
                    partnerEventEntry.CompetitionEventId = partnerCompEvtId;
                    partnerEventEntry.TeamId = teamId;
                    await this.EventEntryService.UpdateEventEntry(partnerEventEntry, this.ActiveRodeoId, false, true);

                    await this.EventEntryService.ReorderEntriesOnAdd(
                        partnerEventEntry.RodeoId,
                        partnerCompEvtId,
                        new List<int> { partnerEventEntry.EventEntryId },
                        partnerEventEntry.CompetitionPosition,
                        partnerEventEntry.GoPosition);
                }
            }

            // The event text is refreshed directly; the ContestantEvents list itself is not
            // replaced here.
            var contestantEvents = await this.ContestantEventService.GetEventsForContestant(this.ActiveRodeoId, this.MemberId);
            this.Contestant.Events = string.Join(", ", contestantEvents.Select(e => e.EventId.ToString()));

            // issave true skips the "already in this go" question, which would otherwise fire for
            // the entry just saved.
            this.LoadContestantsForSelectedEvent(true);

            this.AlertText = $"***Contestant Event Added***";
            this.AlertTextStyle = "HeaderDetailSuccess";
        }

        /// <summary>
        /// Create the contestant event for the member if it does not exist yet.
        /// </summary>
        /// <param name="memberId">The memberId<see cref="int"/></param>
        /// <param name="eventId">The eventId<see cref="Common.Enum.EventIds"/></param>
        /// <returns><see cref="Task"/></returns>
        private async Task CheckAndCreateContestantEvent(int memberId, EventIds eventId)
        {
            // The record is created only if the member does not already have one for this event.
            if (!await this.HasContestantEvent(memberId, eventId))
            {
                int evtId = memberId;
                EventIds parId = eventId;
                // The next free number is fetched first and passed in, so CreateContestantEvent
                // checks it against numbers already taken before using it.
                int number = await this.ContestantEventService.GetNextContestantNumber(this.ActiveRodeoId);
                await this.CreateContestantEvent(evtId, parId, number);
            }
        }

        /// <summary>
        /// LoadtTRPartners
        /// </summary>
        private async void LoadTRPartners()
        {
            // The list is emptied first so rows from an earlier load never mix with the new ones.
            this.Partners.Clear();
            List<TeamMember> currentTeam =
                await this.TeamService.GetTeamMembersForMemberAndType(this.ActiveRodeoId, this.MemberId,
                    TeamTypeIds.NitroIndividual);
            // The member count drives ShowAddTeam; a missing team counts as 0.
            this.TeamMemberCount = currentTeam != null ? currentTeam.Count() : 0;
            // Exactly two members means the team is complete: the list shows only the other
            // member, that member is selected, and Team is loaded for the unlink check.
            if (currentTeam != null && currentTeam.Count == 2)
            {
                // Grouping by Member turns each member's team rows into one TRContestant carrying
                // their event ids; the contestant's own group is skipped.
                var member = currentTeam.GroupBy(
                    p => p.Member, // Key
                    p => p.EventId, // Element
                    (key, g) => new TRContestant(key, g)).Where(x => x.Member.MemberId != this.Contestant.Contestant.MemberId).First();

                this.Partners.Add(member);
                this.SelectedPartner = this.Partners.Any() ? this.Partners.Where(x => x.Member.MemberId == member.Member.MemberId).FirstOrDefault() : null;
                this.Team = this.TeamService.GetTeamForMember(this.ActiveRodeoId, this.MemberId, false);
            }
            else
            {

                // Without a complete team, the eligible teammates come from ReplacementService,
                // filtered by whether the contestant already has rides in their events, the
                // selected event, and the two filter flags.
                var contestantEvents = await this.ContestantEventService.GetEventsForContestant(this.ActiveRodeoId, this.MemberId);
                var results = await this.RideResultService.GetRidesForContestant(
                    (int)this.ActiveRodeoID,
                    new List<int> { this.MemberId },
                    contestantEvents
                        .Where(x => x.EventId.HasValue)
                        .Select(x => x.EventId.Value)
                        .ToList());
                var partners = await this.ReplacementService.GetEligibleTeammateEntries(
                    this.ActiveRodeoId,
                    results.Any(),
                    this.SelectedEvent?.EventId,
                    this.MemberId,
                    this.ShowReplacements,
                    this.ShowAllContestants);
                // Assigned as a new collection, sorted by last name and then first name; rows
                // without an event id are grouped under 0.
                this.Partners = new ObservableCollection<TRContestant>(partners
                    .GroupBy(
                        p => p.Member, // Key
                        p => p.EventId ?? 0, // Element
                        (key, g) => new TRContestant(key, g))
                    .OrderBy(m => m.Member.LastName)
                    .ThenBy(m => m.Member.FirstName).ToList());
            }

            // Both are raised so the view re-syncs the selected partner and the unlink button with
            // the refreshed list.
            this.NotifyOfPropertyChange<TRContestant>(() => this.SelectedPartner);
            this.NotifyOfPropertyChange<bool>(() => this.EnableUnlink);
        }

        /// <summary>
        /// The AddFees
        /// </summary>
        /// <param name="entry">The entry<see cref="EventEntry"/></param>
        /// <returns><see cref="Task"/></returns>
        private async Task AddFees(EventEntry entry)
        {
            // The event's configuration for this rodeo decides whether an appearance amount
            // applies.
            var config = await this.ConfigurationService.GetEventConfigForRodeoEventAsync(entry.RodeoId, this.SelectedRodeoEvent.EventId);
            // A positive DefaultAppearanceFee is stored as an AddedWinnings markup for this member
            // and event; 0 or less adds nothing.
            if (config.DefaultAppearanceFee > 0)
            {
                AddedWinnings winnings = new AddedWinnings
                {
                    AddedWinningsTypeId = Common.Enum.AddedWinningsType.Markup,
                    Amount = config.DefaultAppearanceFee,
                    EventId = this.SelectedRodeoEvent.EventId,
                    MemberId = entry.MemberId,
                    RodeoId = this.ActiveRodeo.RodeoId,
                };

                await this.ConfigurationService.UpdateAddedWinnings(winnings);
            }

            // Runs for every entry, whatever the configuration, so the member's fee total is
            // refreshed after each add.
            await this.FeeMaintenanceService.UpdateProcomFeeAsync(this.RodeoId, entry.MemberId.Value);
        }

        /// <summary>
        /// Determine if the Contestant is already entered into the selected event for the selected member.
        /// </summary>
        /// <param name="memberId">The memberId<see cref="int"/></param>
        /// <param name="eventId">The eventId<see cref="EventIds"/></param>
        /// <returns><see cref="Task{bool}"/></returns>
        private async Task<bool> HasContestantEvent(int memberId, EventIds eventId)
        {
            // Loads all of the member's records in the active rodeo and looks for the event; an
            // empty list gives false.
            return (await this.ContestantEventService.GetEventsForContestant(this.ActiveRodeoId, memberId)).Any(e => e.EventId == eventId);
        }

        /// <summary>
        /// Determine if the Contestant and partner are already entered into the selected event.
        /// </summary>
        /// <returns><see cref="Task{bool}"/></returns>
        private async Task<bool> HasContestantEvent()
        {
            // Checks the current contestant against the event selected in the dialog.
            return await this.HasContestantEvent(this.MemberId, this.SelectedEvent.EventId);
        }

        /// <summary>
        /// Does the contestant already have an entry in the chosen selected CompetitionEvent.
        /// </summary>
        /// <returns><see cref="Task{bool}"/></returns>
        private async Task<bool> IsInEvent()
        {
            // Loads every event entry the contestant has in the rodeo, across all events and gos.
            List<EventEntry> entries = await this.EventEntryService.GetEventsForContestant(this.RodeoId, this.MemberId);
            // The go comes from the selected row's competition when a row is chosen, and from the
            // chosen competition otherwise.
            var goNumber = (this.SelectedEventEntry?.CompetitionEvent ?? this.SelectedRodeoEvent).GoNumber;

            // In a team add, any TRHL or TRHD entry of the partner in the same go blocks the save.
            if (this.ShowPartner && this.SelectedPartner != null)
            {
                if ((await this.EventEntryService.GetEventsForContestant(this.RodeoId, this.SelectedPartner.Member.MemberId))
                    .Where(e => (e.EventId == EventIds.TRHL || e.EventId == EventIds.TRHD) && e.GoNumber == goNumber).Any())
                {
                    return true;
                }

            }

            // Example: with the target in go 2, an entry of the contestant in the same event and
            // go 2 gives true, while one in go 1 gives false.
            return entries.Any(e => e.CompetitionEvent.EventId == this.SelectedEvent.EventId && e.CompetitionEvent.GoNumber == goNumber);
        }

        /// <summary>
        /// CreateContestantEvent
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        private async Task CreateContestantEvent()
        {
            await this.CreateContestantEvent(this.MemberId, this.SelectedEvent.EventId, this.ContestantNumber);
        }

        /// <summary>
        /// CreateContestantEvent
        /// </summary>
        /// <param name="memberId">The memberId<see cref="int"/></param>
        /// <param name="eventId">The eventId<see cref="EventIds"/></param>
        /// <param name="contestantNumber">The contestantNumber<see cref="int"/></param>
        /// <returns><see cref="Task"/></returns>
        private async Task CreateContestantEvent(int memberId, EventIds eventId, int contestantNumber)
        {
            const string whereText = "Contestant Update Error";

            // A positive number is checked for a clash with other members in the rodeo before it
            // is used.
            if (contestantNumber > 0)
            {
                // Not new and already assigned
                if (await this.ContestantEventService.CheckForContestantNumber(this.ActiveRodeoId, contestantNumber, memberId))
                {
                    int suggested = -1;
                    suggested = await this.ContestantEventService.GetNextContestantNumber(this.ActiveRodeoId);
                    // When the number is taken, the user may still keep it; answering No ends the
                    // method without creating a record. If the next number comes back as 0 or
                    // less, no question is asked and the taken number is used.
                    if (suggested > 0 && !this.AskYesNoQuestion(whereText, $"Contestant Number already taken. \nWould you like continue this task and assign this Contestant Number? \n(Next number is {suggested})"))
                    {
                        return;
                    }
                }
            }
            else
            {
                // A number of 0 or less is replaced by the next free number, with no clash check.
                contestantNumber = await this.ContestantEventService.GetNextContestantNumber(this.ActiveRodeoId);
            }

            var entity = new ContestantEvent
            {
                ContestantNumber = contestantNumber,
                EventId = eventId,
                MemberId = memberId,
                RodeoId = this.ActiveRodeoId,
                Unofficial = this.Unofficial
            };

            try
            {
                ContestantEvent contestantEvent = await this.ContestantEventService.Add(entity);
                // Only records the service returns are tracked, so the undo paths delete records
                // that actually exist.
                this.NewContestantEvents.Add(contestantEvent);
                LoggerService.Instance.Log(LogLevel.Info, LogTaskType.Software, $"Added Contestant {contestantNumber} to  event {this.SelectedEvent.EventId}.", "ContestantEventView", "CreateContestantEvent", entity);
            }
            catch (Exception exc)
            {
                // Failures are logged and shown in the alert but not rethrown, so callers such as
                // SaveEventEntry carry on.
                LoggerService.Instance.Error(exc, $"Error adding 'Contestant Event'", entity);

                this.AlertText = $"Error adding 'Contestant Event': " + exc.Message;
                this.AlertTextStyle = "HeaderDetailDanger";
            }
        }

        /// <summary>
        /// Create Partner Contestant Event (meaning the Contestant number)
        /// </summary>
        /// <param name="contestantNum">The contestantNum<see cref="int"/></param>
        /// <param name="evId">The evId<see cref="EventIds"/></param>
        /// <returns><see cref="Task"/></returns>
        private async Task CreatePartnerContestantEvent(int contestantNum, EventIds evId)
        {
            // Unlike CreateContestantEvent, a supplied positive number is used with no clash
            // check.
            if (contestantNum <= 0)
                contestantNum = await this.ContestantEventService.GetNextContestantNumber(this.ActiveRodeoId);

            var entity = new ContestantEvent
            {
                ContestantNumber = contestantNum,
                EventId = evId,
                MemberId = this.SelectedPartner.Member.MemberId,
                RodeoId = this.ActiveRodeoId,
                Unofficial = this.Unofficial
            };

            try
            {
                ContestantEvent contestantEvent = await this.ContestantEventService.Add(entity);

                // Tracked with the contestant's records, so ClearNew's batch delete also removes
                // the partner's record when nothing has been saved.
                this.NewContestantEvents.Add(contestantEvent);
                this.AlertText = $"Contestant Event Added";
                this.AlertTextStyle = "HeaderDetailSuccess";

                LoggerService.Instance.Log(LogLevel.Info, LogTaskType.Software, $"Added Contestant {contestantNum} to  event {this.SelectedEvent.EventId}.", "ContestantEventView", "CreateContestantEvent", entity);
            }
            catch (Exception exc)
            {
                LoggerService.Instance.Error(exc, $"Error adding 'Contestant Event'", entity);
                this.AlertText = $"Error adding 'Contestant Event': " + exc.Message;
                this.AlertTextStyle = "HeaderDetailDanger";
            }
        }

        /// <summary>
        /// The CreateFees
        /// </summary>
        /// <param name="eventId">The eventId<see cref="EventIds"/></param>
        /// <param name="memberId">The memberId<see cref="int"/></param>
        /// <param name="isSlack">The isSlack<see cref="bool"/></param>
        /// <returns><see cref="Task"/></returns>
        private async Task CreateFees(EventIds eventId, int memberId, bool isSlack)
        {
            // A missing member, a missing card level or an empty fee list each throws, and the
            // exception leaves SaveEventEntry or ReplaceTurnout uncaught.
            var member = await this.ContestantService.GetMember(this.RodeoId, memberId);
            if (member == null)
            {
                throw new Exception("Member not found for member (ID:" + memberId + ").");
            }

            if (member.CardLevelId == null)
            {
                throw new Exception("Card level not defined for member (ID:" + memberId + ").");
            }

            // A member with no card type is billed on the JALRANOR fee schedule.
            var cardType = member.CardTypeId == Common.Enum.CardTypeIds.Unknown ? Common.Enum.CardTypeIds.JALRANORCard : member.CardTypeId;
            // The fee configurations are narrowed to this rodeo and event, to the member's card
            // level, and to their card type after the fallback above.
            var cardTypeIds = new List<Common.Enum.CardTypeIds> { cardType };
            var cardLevelIds = new List<Common.Enum.CardLevelIds> { member.CardLevelId.Value };
            var fees = await this.EventFeeConfigurationService.GetAll(this.ActiveRodeoId, eventId, cardTypeIds, cardLevelIds);
            if (!fees.Any())
            {
                throw new Exception($"No applicable fees were found. MemberId: {memberId} EventId: {eventId}");
            }

            // The contestant's existing fees let the loop below skip duplicates and reinstate
            // refunded entry fees.
            var userFees = await this.FeeMaintenanceService.GetFeesForContestant(this.ActiveRodeoId, memberId, true);
            // EventTeamNonMember fees are never added by this loop.
            foreach (var fee in fees.Where(x => x.FeeCodeId != Common.Enum.FeeCodeIds.EventTeamNonMember))
            {
                // Check for refunded entry fee and reverse
                if (fee.FeeCodeId == Common.Enum.FeeCodeIds.Entry && userFees != null)
                {
                    // An existing entry fee of this contestant for this event counts. A refunded one
                    // is reinstated, and no second entry fee is added either way.
                    var refundableFee = userFees.Fees.FirstOrDefault(f => f.FeeCodeId == Common.Enum.FeeCodeIds.Entry && f.EventId == fee.EventId);
                    if (refundableFee != null)
                    {
                        if (refundableFee.Refunded)
                        {
                            // A refunded entry fee is reinstated through the reversal, passing
                            // TurnoutCodeIds.Unknown.
                            await this.FeeMaintenanceService.ReverseRefundEventFee(refundableFee, Common.Enum.TurnoutCodeIds.Unknown, fee.EventId);
                        }

                        // Don't add another fee.
                        continue;
                    }
                }

                // Don't add any team fee if slack team
                if (fee.FeeCodeId == Common.Enum.FeeCodeIds.EventTeam && isSlack)
                {
                    // Slack team entries get every applicable fee except the team fee.
                    continue;
                }

                // A fee is added only when the contestant has no fee with the same event and fee
                // code, so repeated saves do not duplicate charges.
                if (userFees == null || !userFees.Fees.Where(f => f.EventId == fee.EventId && f.FeeCodeId == fee.FeeCodeId).Any())
                {
                    Fee userFee = new Fee
                    {
                        MemberId = memberId,
                        Amount = fee.Amount,
                        EventId = eventId,
                        FeeCodeId = fee.FeeCodeId,
                        RodeoId = this.ActiveRodeoId
                    };
                    // The creation time is taken from the local clock.
                    userFee.CreatedTime = DateTime.Now;
                    await this.FeeMaintenanceService.AddFee(userFee);
                }
            }
        }

        /// <summary>
        /// LoadData
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        public async Task LoadData()
        {
            // CloseStatus stays "Open" until CancelButton or BackButton sets it to "Cancel",
            // "NewContestant" or "NewEvent".
            this.CloseStatus = "Open";

            // A new load starts unsaved, so cancelling it would undo this session's records.
            this.AddComplete = false;

            List<Event> events;
            // Import path: the master record is added as a member of the active rodeo, and the new
            // member starts with no event text.
            if (this.MemberMasteridId > 0)
            {
                // import new contestant.
                var memberMaster = await this.ContestantService.GetMemberMaster(this.MemberMasteridId);
                var member = await this.ContestantService.AddMemberMasterAsMember(memberMaster, this.ActiveRodeoId);
                this.MemberId = member.MemberId;
                this.MemberMasteridId = 0;
                this.Contestant.Contestant = member;
                this.Contestant.Events = string.Empty;
            }
            else if (this.MemberId <= 0)
            {
                // With no member and nothing to import, the user is told and sent back to the
                // contestant list before anything else loads.
                this.ShowMessage("Contestant Not Selected", "A contestant has not been selected");
                this.ChangeView<ContestantListViewModel>();
                return;
            }
            else
            {
                // For an existing member the record is refreshed when found; their contestant
                // events load through GetContestantEvents.
                var member = await this.ContestantService.GetMember(this.ActiveRodeoId, this.MemberId);
                if (member != null)
                {
                    this.Contestant.Contestant = member;
                }

                this.GetContestantEvents();
            }

            // Load recommended contestant number for confirmation
            if (this.ContestantNumber <= 0)
            {
                // The suggested number stays editable; a number already set by the caller is kept
                // and locked.
                this.ContestantNumber = await this.ContestantEventService.GetNextContestantNumber(this.ActiveRodeoId);
                this.EnableContestantNumber = true;
            }
            else
            {
                this.EnableContestantNumber = false;
            }

            // Resets the filter to false, and that setter also reloads the partner list.
            if (this.ShowAllContestants)
            {
                this.ShowAllContestants = false;
            }

            events = this.EventService.GetEventsForRodeo(this.ActiveRodeoId, false);

            // Only events of the contestant's own organization are offered.
            this.Events = events.Where(e => e.OrganizationId == this.Contestant.Contestant.OrganizationId).ToList();
        }

        /// <summary>
        /// The AddBeforeContestant
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public Task AddBeforeContestant()
        {
            // View action for inserting at the selected entry's position, or for adding the first
            // entry of an empty list.
            return this.SaveEventEntry(true);
        }

        /// <summary>
        /// The AddAfterContestant
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public Task AddAfterContestant()
        {
            // View action for inserting one place after the selected entry.
            return this.SaveEventEntry(false);
        }

        /// <summary>
        /// The ReplaceTurnout
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task ReplaceTurnout()
        {
            // A replacement always starts from a chosen row in the contestant list.
            if (this.SelectedEventEntry == null)
            {
                this.ShowNotSelectedMessage("Contestant");
                return;
            }

            // When a partner is chosen, the selected row must contain that partner as either of
            // its two entries.
            if (this.SelectedPartner != null && this.SelectedEventEntry.Member.MemberId != this.SelectedPartner.Member.MemberId && this.PartnerEventEntry.Member.MemberId != this.SelectedPartner.Member.MemberId)
            {
                var title = "Invalid Replacement.";
                var message = $"The team selected does not contain the currently selected contestant. Select the correct replacement team to continue.";
                this.ShowMessage(title, message);
                return;
            }

            // Proceeds only when TurnoutSelected allows it and IsSaveValid passes in replacement
            // mode, which skips the "already entered" refusals but may ask before rebuilding the
            // partner's team.
            if (!this.TurnoutSelected || !await this.IsSaveValid(true, false))
            {
                return;
            }

            // Only non-team replacements create the contestant's record here; team replacements go
            // through ReplacementService.
            if (!await this.HasContestantEvent() && !this.ShowPartner)
            {
                await this.CreateContestantEvent();
            }

            // Loads the entries of the member being replaced, that is, the member on the selected
            // row.
            var eventEntries = await this.EventEntryService.GetEventsForContestant(this.ActiveRodeoId, this.SelectedEventEntry.MemberId ?? 0);
            if (this.ShowPartner)
            {
                // Team replacements pass on only that member's team entries.
                await this.ReplaceTeamRopers(eventEntries.Where(x => x.TeamId.HasValue).ToList());
            }
            else
            {
                foreach (var eventEntry in eventEntries)
                {
                    bool updateStock = false;
                    // Because this loop runs only when ShowPartner is false, the team-event clause
                    // is always true. Example: with the selected row in go 2, turned-out entries
                    // of the same event in gos 2 and 3 are replaced and go 1 is left alone.
                    if ((eventEntry.CompetitionEvent.EventId == this.SelectedEvent.EventId // Same event,
                        && (!this.ShowPartner || (int)eventEntry.CompetitionEvent.EventId == (this.SelectedEvent.EventId == EventIds.TRHD ? (int)EventIds.TRHL : (int)EventIds.TRHD)) // or different team event,
                        && eventEntry.TurnoutCodeId != null && eventEntry.CompetitionEvent.GoNumber >= this.SelectedEventEntry.CompetitionEvent.GoNumber) // turned out and equal to or later than this go
                        || eventEntry.OldMemberId == this.MemberId) // or already replaced by this member
                    {
                        // Undo: when the selected row already lists the contestant as its old
                        // member, the entry's OldMemberId is cleared and it is assigned to the
                        // contestant.
                        if (this.SelectedEventEntry.OldMemberId.HasValue && this.SelectedEventEntry.OldMemberId.Value == this.MemberId)
                        {
                            eventEntry.OldMemberId = null;
                            eventEntry.MemberId = this.MemberId;
                        }
                        else
                        {
                            // Replacement: the entry keeps its slot but passes to the contestant
                            // with turnout code and stock cleared, and its original positions move
                            // to the end of the selected competition.
                            var orgPos = await this.EventEntryService.GetMaxPositions(this.SelectedRodeoEvent);
                            int? stockId = eventEntry.StockId;
                            TurnoutCodeIds? turnoutCode = eventEntry.TurnoutCodeId;
                            eventEntry.OldMemberId = eventEntry.MemberId;
                            eventEntry.MemberId = this.MemberId;
                            eventEntry.IsFeatured = false;
                            eventEntry.TurnoutCodeId = null;
                            eventEntry.StockId = null;
                            eventEntry.OriginalCompetitionPosition = orgPos.Item2 + 1;
                            eventEntry.OriginalGoPosition = orgPos.Item1 + 1;
                            updateStock = true;
                            // A copy placed right after it keeps the replaced member, turnout code
                            // and stock, so the turnout stays on record. Example: an entry at
                            // competition position 5 and go position 3 gives a copy at 6 and 4,
                            // with originals 5 and 3.
                            var entry = new EventEntry
                            {
                                CompetitionEventId = eventEntry.CompetitionEventId,
                                TurnoutCodeId = turnoutCode,
                                OriginalGoPosition = eventEntry.GoPosition,
                                OriginalCompetitionPosition = eventEntry.CompetitionPosition,
                                OriginalCompetitionEventId = eventEntry.CompetitionEventId,
                                CompetitionPosition = eventEntry.CompetitionPosition + 1,
                                GoPosition = eventEntry.GoPosition + 1,
                                MemberId = eventEntry.OldMemberId,
                                RodeoId = eventEntry.RodeoId,
                                TeamId = eventEntry.TeamId,
                                StockId = stockId
                            };
                            entry = await this.EventEntryService.AddEventEntry(entry, this.ActiveRodeoId, true, true);

                            await this.EventEntryService.ReorderEntriesOnAdd(entry.RodeoId, entry.CompetitionEventId.Value, new List<int> { entry.EventEntryId }, entry.CompetitionPosition, entry.GoPosition);
                        }

                        // The entry is saved in both cases; updateStock is true only after a
                        // replacement, whose stock was cleared.
                        await this.EventEntryService.UpdateEventEntry(eventEntry, this.ActiveRodeoId, updateStock);

                        LoggerService.Instance.Log(
                            LogLevel.Warn,
                            $"Turned out contestant with memberId {this.SelectedEventEntry.OldMemberId} replaced by memberId {this.SelectedEventEntry.MemberId} for competitionEventID {eventEntry.CompetitionEventId}",
                            this.SelectedEventEntry,
                            this.ActiveRodeoId);
                    }
                }

                // Update old member since only one is possible.
                this.SelectedEventEntry.OldMemberId = this.SelectedEventEntry.MemberId;
                // The in-memory selected row is updated to match the replacement.
                this.SelectedEventEntry.MemberId = this.MemberId;

                // Fees for the contestant use the selected entry's competition to decide whether
                // it is a slack competition.
                var comp = await this.CompetitionEventService.GetCompetitionEvent(this.SelectedEventEntry.CompetitionEventId.Value);
                await this.CreateFees(this.SelectedEvent.EventId, this.MemberId, comp.Competition.CompetitionType == CompetitionType.Slack);
                await this.AddFees(this.SelectedEventEntry);

                // The event text is rebuilt after the replacement.
                var contestantEvents = await this.ContestantEventService.GetEventsForContestant(this.ActiveRodeoId, this.MemberId);
                this.Contestant.Events = string.Join(", ", contestantEvents.Select(e => e.EventId.ToString()));
            }

            // issave false here, so the "already in this go" question may be asked while the list
            // reloads.
            this.LoadContestantsForSelectedEvent(issave: false);
            this.AddComplete = true;
            // Clearing the override lets the add-team step show again if the team state calls for
            // it.
            this._overrideShowAddTeam = false;
        }

        /// <summary>
        /// Replace all turnout team ropers
        /// </summary>
        /// <param name="eventEntries">Entries to replace</param>
        private async Task ReplaceTeamRopers(List<EventEntry> eventEntries)
        {
            // Get all entries woith the replacement team id
            eventEntries.AddRange((await this.EventEntryService.GetEventsForContestant(this.ActiveRodeoId, this.PartnerEventEntry.MemberId.Value)).Where(x => x.TeamId.HasValue));

            // Combines the team entries of the replaced member and the partner. In the selected
            // row's go it picks the first entry without a turnout code and the first one with one.
            var noTurnoutEvtEntry = eventEntries.Where(x => !x.TurnoutCodeId.HasValue && x.GoNumber == this.SelectedEventEntry.CompetitionEvent.GoNumber).FirstOrDefault();
            var turnedOutEvtEntry = eventEntries.Where(x => x.TurnoutCodeId.HasValue && x.GoNumber == this.SelectedEventEntry.CompetitionEvent.GoNumber).FirstOrDefault();
            // Only the turned-out member's entries are kept.
            eventEntries = eventEntries.Where(e => e.MemberId == turnedOutEvtEntry.MemberId).ToList();
            // Only their competitions from the selected go onward are replaced. Example: team
            // entries in gos 1, 2 and 3 with go 2 selected give go 2 and go 3.
            var competitionEvents = eventEntries.Select(c => c.CompetitionEvent).Where(g => g.GoNumber >= this.SelectedEventEntry.CompetitionEvent.GoNumber).ToList();
            foreach (var currentCompetitionEvent in competitionEvents)
            {
                // Each competition is handed to ReplacementService with the turned-out member, the
                // contestant, the remaining teammate's id and the turned-out entry's competition
                // id.
                await this.ReplacementService.Replace(turnedOutEvtEntry.Member, currentCompetitionEvent.CompetitionEventId, this.Contestant.Contestant, this.ActiveRodeoId, noTurnoutEvtEntry.MemberId.Value, turnedOutEvtEntry.CompetitionEvent.CompetitionId);
            }
        }

        /// <summary>
        /// The LoadEventsForSelectedEventType
        /// </summary>
        /// <param name="eventChanged">The eventChanged<see cref="bool"/></param>
        private async void LoadEventsForSelectedEventType(bool eventChanged)
        {
            // Reloads the contestant's records so the flags reflect anything just created.
            this.ContestantEvents = await this.ContestantEventService.GetEventsForContestant(this.ActiveRodeoId, this.MemberId);

            this.RodeoEvents.Clear();

            // A real event change first deletes this session's unsaved records; the reloads after
            // CreateTeam and AddToRodeo pass false and keep them.
            if (eventChanged)
            {
                // Delete any new event entries if they were created.
                await this.ClearNew("Changed Event");
            }

            var events = await this.CompetitionService.GetCompetionsForRodeoEvent(this.ActiveRodeoId, this.SelectedEvent.EventId);

            // Only long-go competitions are offered, ordered by competition start date and then
            // sequence number.
            events = events.Where(x => x.GoType == Common.Enum.GoType.LongGo).OrderBy(x => x.Competition.StartDate).ThenBy(x => x.Competition.SequenceNumber).ToList();

            // With none found, an error goes to the status bar and the competition list stays
            // empty.
            if (!events.Any())
            {
                EventAggregatorExtensions.Publish(this.EventAggregator, new Events.ChangeStatusBarErrorTextEvent("No events found"));
                return;
            }

            // When a competition has a section 1, its section 0 row is dropped so only numbered
            // sections are offered. Example: competition 10 with sections 0, 1 and 2 keeps 1 and
            // 2, while a competition with only section 0 keeps it.
            var comIds = events.Where(e => e.SectionNumber == 1).Select(e => e.CompetitionId);
            if (comIds.Any())
            {
                events.RemoveAll(t => t.SectionNumber == 0 && comIds.Contains(t.CompetitionId));
            }

            this.RodeoEvents.AddRange(events);
        }

        /// <summary>
        /// Load contestants for the selected competition event
        /// </summary>
        private async void LoadContestantsForSelectedEvent(bool issave = false)
        {
            // The list is emptied before the early return, so clearing the competition also clears
            // the rows.
            this.EventEntryDisplayModels.Clear();

            if (this.SelectedRodeoEvent == null)
            {
                return;
            }

            var compEventIds = new List<int>
                {
                    this.SelectedRodeoEvent.CompetitionEventId
                };

            // Team events add the child competition events, so both sides of each team are
            // fetched.
            if (this.ShowPartner)
            {
                var partnerCompEvent = this.CompetitionEventService.GetChildCompetitionEvents(this.ActiveRodeoId,
                    this.SelectedRodeoEvent);
                compEventIds.AddRange(partnerCompEvent.Select(x => x.CompetitionEventId));
            }

            // Outside a save, a contestant already in this go must confirm; answering No runs
            // BackButton, which clears the competition while the list is showing and nothing is
            // saved.
            if (!issave && await this.CompetitionEventService.ContestantAlreadyInGo(this.SelectedRodeoEvent.CompetitionEventId, this.Contestant.Contestant.MemberId, this.RodeoId) &&
                !this.AskYesNoQuestion("Already Assigned", "This contestant has already been assigned to this Go round, are you sure you want to continue?"))
            {
                await this.BackButton();
                return;
            }

            // Rows are built in the continuation once the fetch has completed, from
            // callback.Result.
            await this.EventEntryService.GetByCompetitionEventAsync(this.ActiveRodeoId, compEventIds).ContinueWith(callback =>
            {
                var displayModels = new BindableCollection<EventEntryDisplayModel>();
                var existingEntries = new List<EventEntry>();
                foreach (var entry in callback.Result)
                {
                    // The first entry of a team opens a row. Entries without a team never match
                    // existingEntries, which holds only team entries, so each one gets its own
                    // row.
                    if (entry.TeamId.HasValue && !existingEntries.Any(x => x.TeamId == entry.TeamId))
                    {
                        existingEntries.Add(entry);
                    }
                    else if (existingEntries.Any(x => x.TeamId == entry.TeamId))
                    {
                        // A later entry of the same team is merged into that row and becomes its
                        // PartnerEventEntry. Example: team 7 entries for A and then B give one row
                        // named "A/B".
                        var model = displayModels.First(x => x.TeamId == entry.TeamId);
                        model.ContestantNames += $"/{entry.Member.FirstName} {entry.Member.LastName}";
                        model.MemberNumbers += $"/{entry.Member.CardType.LegacyPrefix}{(entry.Member.MemberNumber).ToString()}";
                        // A "/" separator is added only when the row already has turnout text, and
                        // a missing turnout code adds an empty value.
                        model.TurnoutCodes += $"{(string.IsNullOrEmpty(model.TurnoutCodes) ? "" : "/")} {(entry.TurnoutCodeId).ToString()}";
                        model.PartnerEventEntry = entry;
                        continue;
                    }

                    // An entry with no member shows as "Placeholder" with an empty member number.
                    var newModel = new EventEntryDisplayModel
                    {
                        ContestantNames = entry.Member != null ? $"{entry.Member.FirstName} {entry.Member.LastName}" : "Placeholder",
                        CompetitionPosition = entry.CompetitionPosition,
                        MemberNumbers = entry.Member != null ? $"{entry.Member.CardType.LegacyPrefix}{entry.Member.MemberNumber}" : "",
                        TurnoutCodes = entry.TurnoutCodeId.ToString(),
                        TeamId = entry.TeamId,
                        EventEntry = entry
                    };
                    displayModels.Add(newModel);
                }

                this.EventEntryDisplayModels.AddRange(displayModels);
            });

            // BeforeText depends on whether the list is empty, so it is raised after the reload.
            this.NotifyOfPropertyChange<string>(() => this.BeforeText);
        }

        /// <summary>
        /// ShowNotSelectedMessage
        /// </summary>
        /// <param name="title">The title<see cref="string"/></param>
        private void ShowNotSelectedMessage(string title)
        {
            // Example: "Competition" gives the title "Invalid Competition" and the message "The
            // Competition was not selected. Please select a Competition and try again."
            var titleText = $"Invalid {title}";
            var message = $"The {title} was not selected. Please select a {title} and try again.";
            this.ShowMessage(titleText, message);
        }

        /// <summary>
        /// The CancelButton
        /// </summary>
        public async void CancelButton()
        {
            // Undo runs first, then the status is set and the host is told to close through the
            // event aggregator.
            await this.Cancel();
            this.CloseStatus = "Cancel";
            EventAggregatorExtensions.Publish(this.EventAggregator, new Events.PopupCloseEvent(true));
        }

        /// <summary>
        /// UpdateUnofficial
        /// </summary>
        public async void UpdateUnofficial()
        {
            // Writes only to a record the contestant already holds; the new flag is taken from the
            // Unofficial property.
            if (this._selectedContestantEvent != null)
            {
                this._selectedContestantEvent.Unofficial = this._unofficial;
                await this.ContestantEventService.UpdateUnofficial(this._selectedContestantEvent);
                LoggerService.Instance.Log(LogLevel.Info, $"Set Contestant {this._selectedContestantEvent.ContestantNumberName} to Unofficial", this.RodeoId);
                // The button hides again once the change is stored.
                this.ShowUpdateButton = false;
                this.AlertText = $"Unofficial Save Successful.";
                this.NotifyOfPropertyChange(() => this.CancelButtonText);
            }
        }

        /// <summary>
        /// Clear new if a cancel.
        /// </summary>
        /// <param name="logNote">Reason for event.</param>
        private async Task ClearNew(string logNote)
        {
            // Only unsaved work is undone; after AddComplete the records are kept.
            if (!this.AddComplete)
            {
                if (this.NewContestantEvents != null && this.NewContestantEvents.Count() > 0)
                {
                    // Every tracked record is deleted in one batch, the partner's included.
                    await this.ContestantEventService.BatchDelete(this.NewContestantEvents);
                    var logText = $"Removed Contestants {string.Join(", ", this.NewContestantEvents.Select(c => c.ContestantNumber))} " +
                        $"from event {string.Join(", ", this.NewContestantEvents.Select(c => c.EventId))}.";
                    LoggerService.Instance.Log(LogLevel.Info, LogTaskType.Software, logText, "ContestantEventView", logNote, this.NewContestantEvents);

                    // Delete the team is it was created automagically
                    var team = this.TeamService.GetTeamForMember(this.ActiveRodeoId, this.NewContestantEvents[0].MemberId);
                    if (team != null && this.Team != null && team.TeamId == this.Team.TeamId)
                    {
                        await this.TeamService.RemoveTeam(team);
                    }
                }
            }
        }

        /// <summary>
        /// Delete all new ContestantEvents.
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task Cancel()
        {
            // After a save, the tracked records are handed to DeleteReplacements instead of being
            // deleted.
            if (this.AddComplete && this.NewContestantEvents != null && this.NewContestantEvents.Count() > 0)
            {
                await this.ReplacementService.DeleteReplacements(this.NewContestantEvents);
            }

            if (!this.AddComplete)
            {
                // Before a save, and only when the contestant is not a replacement, their own
                // saved records are deleted and they are removed from the rodeo.
                if (!(await this.ContestantService.IsContestantReplacement(this.Contestant.Contestant.MemberId, this.ActiveRodeoId)))
                {
                    // Only records with a database id that belong to the contestant are deleted
                    // here; ClearNew below batch-deletes the whole tracked list.
                    foreach (var contestantEvent in this.NewContestantEvents.Where(w => w.ContestantEventId > 0))
                    {
                        if (contestantEvent.MemberId == this.Contestant.Contestant.MemberId)
                        {
                            await this.ContestantEventService.Delete(contestantEvent);
                        }
                    }

                    await this.ContestantService.RemoveMemberFromRodeo(this.Contestant.Contestant.MemberId, this.ActiveRodeoId);
                }

                // ClearNew runs whether or not the contestant is a replacement.
                await this.ClearNew("CancelButton");
            }

            // The session state is reset so a later add starts with nothing tracked and no team.
            this.NewContestantEvents.Clear();
            this.Team = null;
            this._overrideShowAddTeam = false;
        }

        /// <summary>
        /// Go back one step.
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task BackButton()
        {
            // With the list showing and nothing saved, Back only clears the competition and
            // returns to the competition step.
            if (this.ShowContestants && !this.AddComplete)
            {
                // if the list is show and the event is not added cancel the event.
                this.SelectedRodeoEvent = null;
            }
            else if (this.SelectedEvent == null)
            {
                // if the selected event is not set exit no questions asked.
                await this.Cancel();
                // With no event chosen, the dialog closes with "NewContestant" after undoing any
                // unsaved records.
                this.CloseStatus = "NewContestant";
                EventAggregatorExtensions.Publish(this.EventAggregator, new Events.PopupCloseEvent(true));
            }
            else
            {
                // Default, exit back to the pick event
                await this.Cancel();
                // Otherwise the dialog closes with "NewEvent" after the same undo.
                this.CloseStatus = "NewEvent";
                EventAggregatorExtensions.Publish(this.EventAggregator, new Events.PopupCloseEvent(true));
            }

            this.NotifyAllTheVariables();
        }

        /// <summary>
        /// CanClose
        /// </summary>
        public bool CanClose => true;

        /// <summary>
        /// CanCancel
        /// </summary>
        /// <returns>close flag</returns>
        public bool CanCancel
        {
            get
            {
                // Reading this property has a side effect: if there are unsaved records,
                // CancelButton runs and closes the dialog. It always returns true.
                if (!this.AddComplete && this.NewContestantEvents != null && this.NewContestantEvents.Count() > 0)
                {
                    this.CancelButton();
                }

                return true;
            }
        }

        /// <summary>
        /// Defines Variables
        /// </summary>
        private void NotifyAllTheVariables()
        {
            this.NotifyOfPropertyChange(nameof(this.NotifyAllTheVariables));
            // Each flag the view binds reads several of SelectedEvent, ContestantEvents,
            // SelectedRodeoEvent and the team state, so all of them are raised together; a new
            // derived flag has to be added to this list to refresh.
            this.NotifyOfPropertyChange(() => this.ShowAddToRodeo);
            this.NotifyOfPropertyChange(() => this.ShowPartner);
            this.NotifyOfPropertyChange(() => this.Partners);
            this.NotifyOfPropertyChange(() => this.EnableEvents);
            this.NotifyOfPropertyChange(() => this.ShowEvents);
            this.NotifyOfPropertyChange(() => this.ShowCompetition);
            this.NotifyOfPropertyChange(() => this.ShowContestants);
            this.NotifyOfPropertyChange(() => this.ShowAddTeam);
            this.NotifyOfPropertyChange(() => this.EnableUnlink);
            this.NotifyOfPropertyChange(() => this.Contestant);
            this.NotifyOfPropertyChange(() => this.ChooseEventText);
            this.NotifyOfPropertyChange(() => this.ChooseCompetitionText);
            this.NotifyOfPropertyChange(() => this.ChoosePositionText);
            this.NotifyOfPropertyChange(() => this.Unofficial);
            this.NotifyOfPropertyChange(() => this.ShowUpdateButton);
            this.NotifyOfPropertyChange(() => this.EnableOfficial);
            this.NotifyOfPropertyChange(() => this.CancelButtonText);
        }
        #endregion Properties

        #region TR Contestant
        /// <summary>
        /// Defines the <see cref="TRContestant" />
        /// </summary>
        public class TRContestant
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TRContestant"/> class.
            /// </summary>
            /// <param name="member">The member<see cref="Member"/></param>
            /// <param name="events">The events<see cref="IEnumerable{EventIds}"/></param>
            public TRContestant(Member member, IEnumerable<EventIds> events)
            {
                // Holds one member and the event ids from their grouped rows; LoadTRPartners
                // builds one per member, and CreateTeam reads its Member.
                this.Member = member;
                this.Events = events;
            }

            /// <summary>
            /// Gets or sets the Member
            /// </summary>
            public Member Member { get; set; }

            /// <summary>
            /// Gets or sets the Events
            /// </summary>
            public IEnumerable<EventIds> Events { get; set; }
        }
        #endregion TR Contestant

        #region Private fields

        /// <summary>
        /// Defines the _contestant
        /// </summary>
        private ContestantViewModel _contestant;

        /// <summary>
        /// Defines the _memberId
        /// </summary>
        private int _memberId;

        /// <summary>
        /// Defines the _memberMasterId
        /// </summary>
        private int _memberMasterId;

        /// <summary>
        /// Defines the _rodeoEvents
        /// </summary>
        private BindableCollection<CompetitionEvent> _rodeoEvents;

        /// <summary>
        /// Defines the _partners
        /// </summary>
        private ObservableCollection<TRContestant> _partners;

        /// <summary>
        /// Defines the _events
        /// </summary>
        private List<Event> _events;

        /// <summary>
        /// Defines the _contestantEvents
        /// </summary>
        private List<ContestantEvent> _contestantEvents;

        /// <summary>
        /// Defines the _selectedRodeoEvent
        /// </summary>
        private CompetitionEvent _selectedRodeoEvent;

        /// <summary>
        /// Defines the _selectedContestantEvent
        /// </summary>
        private ContestantEvent _selectedContestantEvent;

        /// <summary>
        /// Defines the _selectedEventEntryDM
        /// </summary>
        private EventEntryDisplayModel _selectedEventEntryDM;

        /// <summary>
        /// Defines the _contestantNumber
        /// </summary>
        private int _contestantNumber;

        /// <summary>
        /// Defines the _selectedPartner
        /// </summary>
        private TRContestant _selectedPartner;

        /// <summary>
        /// Defines the _addComplete
        /// </summary>
        private bool _addComplete;

        /// <summary>
        /// Defines the _selectedEvent
        /// </summary>
        private Event _selectedEvent;

        /// <summary>
        /// Defines the _showReplacements
        /// </summary>
        private bool _showReplacements;

        /// <summary>
        /// Defines the _unofficial
        /// </summary>
        private bool _unofficial;

        /// <summary>
        /// Defines the _showUpdateButton
        /// </summary>
        private bool _showUpdateButton;

        /// <summary>
        /// Defines the _overrideShowAddTeam
        /// </summary>
        private bool _overrideShowAddTeam;

        /// <summary>
        /// Defines the _showAllContestants
        /// </summary>
        private bool _showAllContestants;

        /// <summary>
        /// Defines the _enableContestantNumber
        /// </summary>
        private bool _enableContestantNumber;

        /// <summary>
        /// Defines the _partnerText
        /// </summary>
        private string _partnerText;

        /// <summary>
        /// Defines the _isLoading
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Defines the _alertText
        /// </summary>
        private string _alertText;

        /// <summary>
        /// Defines the _alertTextStyle
        /// </summary>
        private string _alertTextStyle;

        #endregion Private fields
    }
}
