/*
 * Lets a user assign, replace or clear a turnout code on a contestant's event entries in the
 * active rodeo, and drives the matching fee, score and payoff updates. LoadData rebuilds
 * ContestantEvents in one of three ways. It can use a supplied EventEntries set, with one
 * population pass per entry's member. It can load only the code list when interactive elements are
 * hidden. Otherwise it uses ContestantId alone. It then selects an item. Selecting an item reloads
 * that event's turnout codes and, once they arrive, restores the item's current code and turns
 * editing on or off. Save and ClearTurnoutButton call the services in a fixed order and then
 * reload with the status message kept. ContestantId is shared state: loading and selection both
 * overwrite it, and every later service call reads it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Dialog screen whose setters keep SaveEnabled in step. Both the selected-event setter and the
    /// selected-code setter recompute it from the event, the code and the event's HasCompeted flag,
    /// so the result does not depend on which setter runs first.
    /// </summary>
    public class ContestantTurnoutViewModel : ValidatingScreen<ContestantTurnoutViewModel>, IDialogViewModel
    {
        /// <summary>
        /// Raw refund flag. The public CanRefundFees also requires TurnoutEnabled.
        /// </summary>
        private bool _canRefundFees;
        /// <summary>
        /// Member the services query. LoadData reassigns it for each event entry, and the selection
        /// continuation sets it to the selected item's contestant.
        /// </summary>
        private int _contestantId;
        private Member _data;
        private ICollection<EventEntry> _eventEntries;
        private bool _hasMultipleEventEntries;
        private string _information;
        private string _pageTitle;
        private string _gridHeaderText;
        private bool _refundFees;
        /// <summary>
        /// Backing field for SaveEnabled. It is true only when an event is selected, a code is
        /// selected and the event has not been competed.
        /// </summary>
        private bool _saveEnabled;
        private TurnoutEventItem _selectedContestantEvent;
        private TurnoutCode _selectedTurnoutCode;
        private int _selectedTurnoutCodeIndex;
        private bool _showInteractiveElements;
        private bool _showTeamRopingPartnerWarning;

        #region Constructor

        public string Information
        {
            get => _information;
            set
            {
                _information = value;
                NotifyOfPropertyChange(() => Information);
            }
        }

        public int ContestantId
        {
            get => _contestantId;
            set
            {
                _contestantId = value;
                NotifyOfPropertyChange(() => ContestantId);
            }
        }

        public Member Data
        {
            get => _data;
            set
            {
                _data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }

        public bool SaveEnabled
        {
            get => _saveEnabled;
            set
            {
                _saveEnabled = value;
                NotifyOfPropertyChange(() => SaveEnabled);
            }
        }

        public TurnoutEventItem SelectedContestantEvent
        {
            get => _selectedContestantEvent;
            set
            {
                _selectedContestantEvent = value;
                // Uses whatever code is selected before the new event's codes load. The
                // continuation recomputes it wherever it sets the index.
                SaveEnabled = _selectedContestantEvent != null && _selectedTurnoutCode != null 
                    && !_selectedContestantEvent.HasCompeted;
                NotifyOfPropertyChange(() => SelectedContestantEvent);
                NotifyOfPropertyChange(() => CanClearTurnout);
                // LoadTurnoutCodes clears TurnoutCodes before its first await, so the list is
                // empty as soon as this call returns. The continuation runs only after the event's
                // codes have been appended.
                LoadTurnoutCodes(value).ContinueWith(callback =>
                {
                    // Each new selection starts with the refund option off, and
                    // TurnoutTypeSelectionChanged may turn it back on.
                    RefundFees = false;
                    // Editing is allowed only when the item has no ride, or its ride reports no
                    // HasRide(). A recorded ride clears the selected code through index -1 and
                    // disables turnout.
                    if (_selectedContestantEvent != null 
                        && (_selectedContestantEvent.Ride == null || !_selectedContestantEvent.Ride.HasRide()))
                    {
                        if (_selectedContestantEvent?.TurnoutCode != null)
                        {
                            // Restores the event's existing code in the list; if no loaded code
                            // matches, IndexOf returns -1 and the index setter clears the code.
                            SelectedTurnoutCodeIndex = TurnoutCodes
                                .IndexOf(TurnoutCodes
                                    .FirstOrDefault(x => 
                                        x.TurnoutCodeId == _selectedContestantEvent.TurnoutCode.TurnoutCodeId));
                        }

                        TurnoutEnabled = true;
                    }
                    else
                    {
                        SelectedTurnoutCodeIndex = -1;
                        TurnoutEnabled = false;
                    }

                    // True when any listed item with the same EventId, including the selected one,
                    // has competed or carries a non-zero turnout code. For example, two entries in
                    // one event where one has competed block refunds on both.
                    var notOpenEvents = ContestantEvents.Any(
                        x => x.EventId == _selectedContestantEvent.EventId && 
                        (x.HasCompeted || x.TurnoutCode != null && x.TurnoutCode.TurnoutCodeId != 0));

                    if (notOpenEvents)
                    {
                        CanRefundFees = false;
                    }

                    if (_selectedContestantEvent != null)
                    {
                        // Later calls from Save, ReturnFees and the fee update use this member.
                        // This matters when several contestants' entries are listed together.
                        ContestantId = _selectedContestantEvent.ContestantId;
                    }

                    // TurnoutEnabled is an auto-property with no notification of its own, so the
                    // change is raised here.
                    NotifyOfPropertyChange(() => TurnoutEnabled);
                    NotifyOfPropertyChange(() => SelectedTurnoutCodeIndex);
                });
            }
        }

        /// <summary>
        /// Position in TurnoutCodes. It is kept in step with SelectedTurnoutCode, which the setter
        /// derives from it.
        /// </summary>
        public int SelectedTurnoutCodeIndex
        {
            get => _selectedTurnoutCodeIndex;
            set
            {
                _selectedTurnoutCodeIndex = value;

                // An index of -1 or an empty list clears the previously chosen code, and
                // SaveEnabled follows the current code.
                if (TurnoutCodes.Count > 0 && _selectedTurnoutCodeIndex != -1)
                {
                    SelectedTurnoutCode = TurnoutCodes[_selectedTurnoutCodeIndex];
                }
                else
                {
                    SelectedTurnoutCode = null;
                }
                NotifyOfPropertyChange(() => SelectedTurnoutCodeIndex);
            }
        }

        /// <summary>
        /// Chosen code for the selected event. Save and RemoveScore read it, and Save does nothing
        /// while it is null.
        /// </summary>
        public TurnoutCode SelectedTurnoutCode
        {
            get => _selectedTurnoutCode;
            set
            {
                _selectedTurnoutCode = value;
                SaveEnabled = _selectedContestantEvent != null 
                    && _selectedTurnoutCode != null &&
                    !_selectedContestantEvent.HasCompeted;
                NotifyOfPropertyChange(() => SelectedTurnoutCode);
            }
        }

        /// <summary>
        /// Set only by the selection continuation, which raises its change notification manually.
        /// CanRefundFees reads it on every get.
        /// </summary>
        public bool TurnoutEnabled { get; set; }

        /// <summary>
        /// Counts listed items with HasCompeted set. It is recomputed on each read and raises no
        /// notification.
        /// </summary>
        public int RideCount => ContestantEvents.Count(x => x.HasCompeted);

        public BindableCollection<TurnoutCode> TurnoutCodes { get; set; }

        public BindableCollection<TurnoutEventItem> ContestantEvents { get; set; }

        /// <summary>
        /// Setup order matters. TurnoutCodes must exist before index -1 is assigned, because that
        /// setter reads its Count. ContestantEvents must exist before the selection is set to null.
        /// That null selection's continuation calls ContestantEvents.Any, and with the list empty
        /// the lambda that reads the null selection is never evaluated.
        /// </summary>
        public ContestantTurnoutViewModel(IContestantService contestantService,
                                           ITurnoutCodeService turnoutCodeService,
                                           IContestantEventService contestantEventService,
                                           IEventEntryService eventEntryService,
                                           IRideResultService rideResultService,
                                           IFeeMaintenanceService feeMaintenanceService,
                                           IPayoffCalculationService payoffCalculationService,
                                           ICompetitionEventService compEvtSvc,
                                           IEventConfigurationService evtConfSvc,
                                           IStandingsService standingsSvc,
                                           IDayMoneyCalculationService dmSvc,
                                           ITeamService teamService)
        {
            ContestantService = contestantService;
            TurnoutCodeService = turnoutCodeService;
            ContestantEventService = contestantEventService;
            EventEntryService = eventEntryService;
            RideResultService = rideResultService;
            FeeMaintenanceService = feeMaintenanceService;
            PayoffCalculationService = payoffCalculationService;
            CompetitionEventService = compEvtSvc;
            EventConfigurationService = evtConfSvc;
            StandingsService = standingsSvc;
            DayMoneyCalculationService = dmSvc;
            TeamService = teamService;
            TurnoutCodes = new BindableCollection<TurnoutCode>();
            ContestantEvents = new BindableCollection<TurnoutEventItem>();
            SelectedTurnoutCodeIndex = -1;
            SelectedContestantEvent = null;
            ShowInteractiveElements = true;
            ShowTeamRopingPartnerWarning = false;
            PageTitle = "Select Turnout Codes";
        }

        #endregion Constructor

        #region Properties

        private IStandingsService StandingsService { get; }

        private IContestantService ContestantService { get; }

        private IDayMoneyCalculationService DayMoneyCalculationService { get; }

        private IEventConfigurationService EventConfigurationService { get; }

        private ITurnoutCodeService TurnoutCodeService { get; }

        private IContestantEventService ContestantEventService { get; }

        private ICompetitionEventService CompetitionEventService { get; }

        private IEventEntryService EventEntryService { get; }

        private IRideResultService RideResultService { get; }

        private IFeeMaintenanceService FeeMaintenanceService { get; }

        private IPayoffCalculationService PayoffCalculationService { get; }

        private ITeamService TeamService { get; }

        public bool HasMultipleEventEntries
        {
            get => _hasMultipleEventEntries;
            set
            {
                _hasMultipleEventEntries = value;
                NotifyOfPropertyChange(() => HasMultipleEventEntries);
            }
        }

        public bool RefundFees
        {
            get => _refundFees;
            set
            {
                _refundFees = value;
                NotifyOfPropertyChange(() => RefundFees);
            }
        }

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                _pageTitle = value;
                NotifyOfPropertyChange(() => PageTitle);
            }
        }

        public bool ShowInteractiveElements
        {
            get => _showInteractiveElements;
            set
            {
                _showInteractiveElements = value;
                NotifyOfPropertyChange(() => ShowInteractiveElements);
            }
        }

        public bool ShowTeamRopingPartnerWarning
        {
            get => _showTeamRopingPartnerWarning;
            set
            {
                _showTeamRopingPartnerWarning = value;
                NotifyOfPropertyChange(() => ShowTeamRopingPartnerWarning);
            }
        }

        /// <summary>
        /// True only when the stored flag is set and turnout editing is enabled for the current
        /// selection.
        /// </summary>
        public bool CanRefundFees
        {
            get => _canRefundFees && TurnoutEnabled;
            set
            {
                _canRefundFees = value;
                NotifyOfPropertyChange(() => CanRefundFees);
            }
        }

        /// <summary>
        /// Has no backing field, so the SelectedContestantEvent setter raises its change
        /// notification.
        /// </summary>
        public bool CanClearTurnout => SelectedContestantEvent != null && !SelectedContestantEvent.HasCompeted;

        public string GridHeaderText
        {
            get => _gridHeaderText;
            set
            {
                _gridHeaderText = value;
                NotifyOfPropertyChange(() => GridHeaderText);
            }
        }

        /// <summary>
        /// When set, LoadData lists only these entries' events, gathered member by member. When
        /// null, LoadData lists every event of ContestantId.
        /// </summary>
        public ICollection<EventEntry> EventEntries
        {
            get => _eventEntries;
            set
            {
                _eventEntries = value;
                NotifyOfPropertyChange(() => EventEntries);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A null item leaves the code list empty, because it is cleared before the null check.
        /// </summary>
        private async Task LoadTurnoutCodes(TurnoutEventItem value)
        {
            TurnoutCodes.Clear();

            if (value != null)
            {
                await LoadTurnoutCodesAsync(value.EventId);
            }
        }

        /// <summary>
        /// Appends rather than replaces, so it expects callers to have cleared the list first.
        /// </summary>
        private async Task LoadTurnoutCodesAsync(EventIds id)
        {
            var result = await TurnoutCodeService.GetTurnoutCodesForEvent(id);
            TurnoutCodes.AddRange(result);
        }

        /// <summary>
        /// Public entry point. It wipes the status message before reloading.
        /// </summary>
        public async Task LoadData()
        {
            await LoadData(false);
        }

        #endregion Methods

        #region Screen

        bool IDialogViewModel.CanClose => true;

        public bool CanCancel => true;

        /// <summary>
        /// Callers pass preserveMessage as true after a save or clear, so the status text they set
        /// survives the reload.
        /// </summary>
        private async Task LoadData(bool preserveMessage)
        {
            // Without an active rodeo, every service call below would need ActiveRodeoID.Value.
            // The screen shows a message and switches to rodeo selection instead.
            if (!ActiveRodeoID.HasValue)
            {
                ShowMessage("Rodeo Not Selected", "A rodeo has not been selected.");
                this.ChangeView<SelectRodeoViewModel>();
                return;
            }

            if (!preserveMessage)
            {
                Information = "";
            }

            // The list is rebuilt from scratch on every load, so items never carry stale ride or
            // turnout state.
            ContestantEvents.Clear();

            if (EventEntries != null)
            {
                // Set before population, because every TurnoutEventItem is constructed with this
                // flag.
                HasMultipleEventEntries = EventEntries.Count > 1;
                foreach (var entry in EventEntries)
                {
                    // Each entry switches ContestantId so that HandleTurnoutPopulation loads that
                    // member's events.
                    ContestantId = entry.MemberId.Value;
                    await HandleTurnoutPopulation(ContestantEvents);
                }

                // Prefers the first entry whose turnout code is set and is not Cancelled, and
                // falls back to the first entry. It only sets ContestantId, which the selection
                // continuation later overwrites.
                EventEntry firstEvent = EventEntries
                    .FirstOrDefault(x => x.TurnoutCodeId != null && x.TurnoutCodeId != TurnoutCodeIds.Cancelled) 
                    ?? EventEntries.FirstOrDefault();
                
                if (firstEvent != null)
                {
                    ContestantId = firstEvent.MemberId.Value;
                }

                // Picks the item for the first supplied entry, or else the first item. With an
                // empty EventEntries the loop adds nothing, so the lambda that reads a null
                // FirstOrDefault() is never run.
                SelectedContestantEvent = ContestantEvents
                    .FirstOrDefault(x => 
                        x.EventEntryId == EventEntries.FirstOrDefault().EventEntryId) ?? ContestantEvents.FirstOrDefault();
            }
            else if (!ShowInteractiveElements)
            {
                // Non-interactive mode builds no event list and only fills TurnoutCodes with the
                // Unknown event's codes.
                await LoadTurnoutCodesAsync(EventIds.Unknown);
            }
            else
            {
                // Single-contestant mode uses the ContestantId set by the caller.
                HasMultipleEventEntries = false;
                await HandleTurnoutPopulation(ContestantEvents);
                SelectedContestantEvent = ContestantEvents.FirstOrDefault();
            }

            if (HasMultipleEventEntries)
            {
                // Not-yet-competed TRHD or TRHL items. The query is lazy and is enumerated by each
                // All call below.
                var breakawayEvents = ContestantEvents
                    .Where(
                        entry =>
                            (entry.EventId == EventIds.TRHD || entry.EventId == EventIds.TRHL) &&
                            !entry.HasCompeted);

                // The warning shows only for a mix. For example, with one TRHD item turned out and
                // one TRHL item not, the first All is false and the second is false, so the
                // warning shows. No matching items makes All true, so there is no warning.
                if (breakawayEvents.All(entry => entry.Turnout != null) || breakawayEvents.All(entry => entry.Turnout == null))
                {
                    ShowTeamRopingPartnerWarning = false;
                }
                else
                {
                    ShowTeamRopingPartnerWarning = true;
                }

                GridHeaderText = "Contestant - Event/Partner";
            }
            else
            {
                ShowTeamRopingPartnerWarning = false;
                GridHeaderText = "Event/Partner";
            }

            // Moves keyboard focus to the event list control.
            Helpers.FocusManager.SetFocus(this, "ContestantEvents");
        }

        /// <summary>
        /// Stores the member in Data. When HasPointsInAllAssignedPerfs is true, it adds no items
        /// and switches to the contestant list, but LoadData keeps running after this returns.
        /// </summary>
        private async Task HandleTurnoutPopulation(BindableCollection<TurnoutEventItem> list)
        {
            var member = await ContestantService.GetMember(ActiveRodeoID.Value, ContestantId);
            Data = member;

            var hasPoints = await ContestantEventService.HasPointsInAllAssignedPerfs(ActiveRodeoID.Value, ContestantId);

            if (hasPoints)
            {
                var msg = string.Format(Properties.Resources.ContestantAlreadyHasPointsMessage, Data.PublishName);
                ShowMessage(Properties.Resources.ContestantAlreadyHasPointsTitle, msg);

                this.ChangeView<ContestantListViewModel>();
                return;
            }

            await CreateTurnoutEventItems(list);
        }

        /// <summary>
        /// Fetches all of the member's event entries and all their ride results in one call. It
        /// then builds one item per entry, skipping entries whose event is not among the supplied
        /// EventEntries.
        /// </summary>
        private async Task CreateTurnoutEventItems(BindableCollection<TurnoutEventItem> list)
        {
            var events = await EventEntryService.GetEventsForContestant(ActiveRodeoID.Value, ContestantId);

            // Null when EventEntries is null. The check below tests EventEntries first, so
            // Contains is never called on null.
            IEnumerable<EventIds> eventIds = EventEntries?.Select(x => x.EventId);

            var rides = await RideResultService.GetByEventEntries(events.Select(e => e.EventEntryId).ToList());
            foreach (var eventEntry in events)
            {
                if (EventEntries != null && !eventIds.Contains(eventEntry.EventId))
                {
                    continue;
                }

                // Entries without a result get an empty RideResult, so each item receives a
                // non-null ride.
                var ride = new RideResult();

                if (rides.Any())
                {
                    var lclRide = rides.FirstOrDefault(r => r.EventEntryId == eventEntry.EventEntryId);

                    if (lclRide != null)
                    {
                        ride = lclRide;
                    }
                }

                // Fills in the member and team members when missing, presumably for item display.
                if (eventEntry.Member == null)
                {
                    eventEntry.Member = await ContestantService.GetMember(ActiveRodeoID.Value, eventEntry.MemberId.Value);
                }
                
                if (eventEntry.EventTeam != null)
                {
                    eventEntry.EventTeam.Members = await TeamService.GetTeamMembersForTeam(eventEntry.TeamId);
                }

                var item = new TurnoutEventItem(eventEntry, ride, HasMultipleEventEntries);
                list.Add(item);
            }
        }

        #endregion Screen

        #region Commands/Events/Checks

        /// <summary>
        /// Reads the competition event and whether its go is complete before clearing. The branch
        /// below therefore reflects the state prior to this turnout being cleared.
        /// </summary>
        public async Task ClearTurnoutButton()
        {
            Information = "";

            var compEvt = await CompetitionEventService.GetCompetitionEvent(SelectedContestantEvent.CompetitionEventId.Value);

            var isGoComplete = await CompetitionEventService.IsGoComplete(ActiveRodeo.RodeoId, 
                                                                  SelectedContestantEvent.EventId, 
                                                                  compEvt.GoNumber);

            await EventEntryService.ClearTurnouts(new List<int>
            {
                SelectedContestantEvent.EventEntryId
            });

            // Recomputes the member's fee after the turnout is removed.
            await FeeMaintenanceService.UpdateProcomFeeAsync(RodeoId, ContestantId);

            await CompetitionEventService.SetComplete(SelectedContestantEvent.CompetitionEventId.Value);

            // What-if money recalculates and saves the event payoff and standings. Otherwise
            // payouts and day money are cleared only when the go had been complete.
            if (ActiveRodeo.CalcWhatIfMoney)
            {
                await PayoffCalculationService.CalculateAndSavePayoffForEventAsync(ActiveRodeoID, 
                                                                           SelectedContestantEvent.CompetitionEventId);

                await RideResultService.UpdateStandingsPayoffPostTurnout(ActiveRodeoID.Value, 
                                                                 new List<int>{ SelectedContestantEvent.CompetitionEventId.Value });
            }
            else if (isGoComplete)
            {
                await RideResultService.ClearPayoutsForGo(ActiveRodeo.RodeoId, SelectedContestantEvent.EventId, compEvt.GoNumber);
                await RideResultService.ClearDayMoney(compEvt.CompetitionEventId);
            }

            Information = "Turnout cleared for the selected event.";
            await LoadData(true);
        }


        /// <summary>
        /// Handles the code list's selection change and ignores senders that are not ListBox
        /// controls. For a chosen code in interactive mode, refunds default on only when the code
        /// AdjustsPayoff and the contestant has no points in the event. For example, AdjustsPayoff
        /// with no points gives RefundFees true.
        /// </summary>
        public async void TurnoutTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var senderInstance = sender as ListBox;

            if (senderInstance == null)
            {
                return;
            }

            var turnout = senderInstance.SelectedItem as TurnoutCode;
            if (turnout != null && ShowInteractiveElements)
            {
                await ContestantEventService.HasPointsInEvent(ActiveRodeoID.Value, SelectedContestantEvent.EventId, ContestantId)
                    .ContinueWith(x =>
                    {
                        var result = x.Result;
                        RefundFees = turnout.AdjustsPayoff && !result;
                        // Whatever the point check finds, this turns the refund option off once a
                        // code has been chosen.
                        CanRefundFees = false;
                    });
            }
        }

        /// <summary>
        /// Pressing Return saves only when the Save button would be enabled.
        /// </summary>
        public async void SaveEnter(KeyEventArgs keyArgs)
        {
            if (keyArgs.Key == Key.Return && SaveEnabled)
            {
                await Save();
            }
        }

        /// <summary>
        /// RemoveScore can stop the save. Otherwise fees are refunded before the turnout is
        /// recorded, and the fee is recomputed afterwards. The list reloads with the message kept,
        /// and PopupDoneEvent is published last.
        /// </summary>
        public async Task Save()
        {
            if (SelectedTurnoutCode == null)
            {
                return;
            }

            Information = "";

            var removedScore = await RemoveScore();
            if (!removedScore)
            {
                return;
            }

            await ReturnFees(SelectedTurnoutCode.TurnoutCodeId);

            await EventEntryService.Turnout(SelectedContestantEvent.EventEntryId, SelectedTurnoutCode.TurnoutCodeId);
            
            await FeeMaintenanceService.UpdateProcomFeeAsync(RodeoId, ContestantId);

            Information = "Updated turnout information for selected contestant (and related qualified events)";
            await LoadData(true);
            EventAggregator.Publish(new PopupDoneEvent(true));
        }

        /// <summary>
        /// Passes the user's RefundFees choice to the service together with the selected event and
        /// go. The service decides what happens when the choice is false.
        /// </summary>
        private async Task ReturnFees(TurnoutCodeIds turnoutCodeId)
        {
            var model = new RefundEventFeesModel
            {
                RodeoId = ActiveRodeoID.Value,
                MemberId = ContestantId,
                TurnoutCodeId = turnoutCodeId,
                EventId = SelectedContestantEvent.EventId,
                RefundFee = RefundFees,
                GoNumber = SelectedContestantEvent.Go
            };
            await FeeMaintenanceService.RefundEventFees(model);
        }

        /// <summary>
        /// Builds the same model as ReturnFees but calls ReverseRefundEventFees.
        /// </summary>
        private async Task ReverseReturnFees(TurnoutCodeIds turnoutCodeId)
        {
            var model = new RefundEventFeesModel
            {
                RodeoId = ActiveRodeoID.Value,
                MemberId = ContestantId,
                TurnoutCodeId = turnoutCodeId,
                EventId = SelectedContestantEvent.EventId,
                RefundFee = RefundFees,
                GoNumber = SelectedContestantEvent.Go
            };
            await FeeMaintenanceService.ReverseRefundEventFees(model);
        }

        /// <summary>
        /// Returns false to stop Save. An existing score is confirmed and removed before the
        /// duplicate-code check, so a request rejected as a duplicate has already lost its score.
        /// </summary>
        private async Task<bool> RemoveScore()
        {
            var hasScore = await RideResultService.HasScore(SelectedContestantEvent.EventEntryId);
            if(hasScore)
            {
                var isOk = ShowOkCancel("Assign Turnout", "Points are already assigned for this contestant for this GoRound, are you sure you want to continue?");
                if (!isOk)
                {
                    return false;
                }

                await RideResultService.RemoveScore(SelectedContestantEvent.EventEntryId);
            }

            // When the event has no code, the ?. yields null, which never equals a code id, so the
            // check passes.
            if (SelectedContestantEvent.TurnoutCode?.TurnoutCodeId == SelectedTurnoutCode.TurnoutCodeId)
            {
                ShowMessage("Duplicate Turnout", "This contestant is already turnedout with turnout code: " + SelectedTurnoutCode.Code + " Cancelling turnout request.");
                return false;
            }

            // Non-empty Turnout text means a turnout already exists. After confirmation it is
            // cleared so the new code replaces it.
            if(!string.IsNullOrEmpty(SelectedContestantEvent.Turnout))
            {
                var isOk = ShowOkCancel("Assign Turnout", "This contestant has already been turned out for this GoRound, are you sure you want to continue?");
                if (!isOk)
                {
                    return false;
                }

                await EventEntryService.ClearTurnouts(new List<int>{ SelectedContestantEvent.EventEntryId });
            }

            return true;
        }

        #endregion Commands/Events/Checks
    }
}
