/*
 * Lets an operator view and hand-edit payout amounts for a rodeo event, either as pooled average
 * (aggregate) results or for one go round of a selected competition, then save them and mark that
 * selection as overridden. LoadData rebuilds PayoutItems from the selection held in
 * EventCompetitionSelection, and it runs again when either mode toggle changes or an
 * EventCompetitionChangedEvent arrives. For team roping, TRHD and TRHL rows of the same team are
 * merged into one item carrying a partner id, and Save splits such items back into two records
 * with the same amounts. Save writes the rows and then sets an overwritten flag on the event
 * configuration or competition event; Reset clears that flag, asks the payoff calculation service
 * to recompute, and reloads. Each of these operations raises IsLoading while it runs and logs
 * exceptions instead of rethrowing them.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Implements IHandleWithTask for EventCompetitionChangedEvent, so Handle hands back the reload
    /// as a task.
    /// </summary>
    public class ManualPayoutViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        private readonly IRideResultService _rideResultService;
        private readonly IAggregateDataService _aggregateDataService;
        private readonly ICompetitionEventService _competitionEventService;
        private readonly IEventConfigurationService _eventConfigurationService;
        private readonly IGoRoundService _goRoundService;
        private readonly ITeamService _teamService;
        private readonly IEventEntryService _eventEntryService;
        private readonly IPayoffCalculationService _payoffCalculationService;

        /// <summary>
        /// Shared selection state that LoadData, Save and Reset read: rodeo event, competition, go
        /// number and the list of all competition events. It is injected and assigned in the
        /// constructor, and its setter raises change notification without reloading.
        /// </summary>
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get => _eventCompetitionSelection;
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(nameof(EventCompetitionSelection));
            }
        }

        /// <summary>
        /// Rows bound for editing. LoadData clears and refills this same collection instead of
        /// replacing it, and Save reads the edited amounts back from it.
        /// </summary>
        private ObservableCollection<PayoutItemModel> _payoutItems;
        public ObservableCollection<PayoutItemModel> PayoutItems
        {
            get => _payoutItems;
            set
            {
                _payoutItems = value;
                NotifyOfPropertyChange(nameof(PayoutItems));
            }
        }

        /// <summary>
        /// Chooses between average payouts and a single go round. The setter reloads only on a real
        /// change, so assigning the current value does nothing. The task from LoadData is not
        /// awaited here, so the setter returns while the reload may still be running.
        /// </summary>
        private bool _isAverageMode;
        public bool IsAverageMode
        {
            get => _isAverageMode;
            set
            {
                if (_isAverageMode != value)
                {
                    _isAverageMode = value;
                    NotifyOfPropertyChange(nameof(IsAverageMode));
                    LoadData();
                }
            }
        }

        /// <summary>
        /// Forwarded to GetGoRoundData. When false, it also makes LoadData fetch the partner
        /// event's go data separately for team roping. Like IsAverageMode, it reloads only when the
        /// value changes.
        /// </summary>
        private bool _showAllContestantsInGo;
        public bool ShowAllContestantsInGo
        {
            get => _showAllContestantsInGo;
            set
            {
                if (_showAllContestantsInGo != value)
                {
                    _showAllContestantsInGo = value;
                    NotifyOfPropertyChange(nameof(ShowAllContestantsInGo));
                    LoadData();
                }
            }
        }

        /// <summary>
        /// Busy flag raised by LoadData, Save and Reset and cleared in their finally blocks, so it
        /// drops even when an exception is caught.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Stores the services and starts with an empty PayoutItems, so LoadData and Save can use
        /// it without a null check. It subscribes to the event aggregator so Handle receives
        /// competition changes, and asks the selection to run its initial load.
        /// </summary>
        public ManualPayoutViewModel(
            IRideResultService rideResultService,
            IAggregateDataService aggregateDataService,
            ICompetitionEventService competitionEventService,
            IEventConfigurationService eventConfigurationService,
            IGoRoundService goRoundService,
            ITeamService teamService,
            IEventEntryService eventEntryService,
            IPayoffCalculationService payoffCalculationService,
            EventCompetitionSelectionViewModel eventCompetitionSelection)
        {
            _rideResultService = rideResultService;
            _aggregateDataService = aggregateDataService;
            _competitionEventService = competitionEventService;
            _eventConfigurationService = eventConfigurationService;
            _goRoundService = goRoundService;
            _teamService = teamService;
            _eventEntryService = eventEntryService;
            _payoffCalculationService = payoffCalculationService;
            _eventCompetitionSelection = eventCompetitionSelection;
            Title = "Manual Payout Entry";
            PayoutItems = new ObservableCollection<PayoutItemModel>();

            EventAggregator.Subscribe(this);
            _eventCompetitionSelection.LoadInit();
        }

        /// <summary>
        /// Rebuilds PayoutItems for the current selection. With no rodeo event selected it returns
        /// before raising IsLoading and leaves the existing rows untouched. Exceptions are logged
        /// and not rethrown, so callers such as Reset carry on after a failed load.
        /// </summary>
        public async Task LoadData()
        {
            if (EventCompetitionSelection?.SelectedRodeoEvent == null) 
                return;

            IsLoading = true;
            try
            {
                // Clearing first means an early return below, such as no competition in go-round
                // mode, leaves the grid empty instead of showing stale rows.
                PayoutItems.Clear();
                
                var events = EventCompetitionSelection.SelectedRodeoEvent.Events;
                // Team roping is detected when any event config of the selected rodeo event
                // carries TRHD or TRHL. This switches both branches below to pairing rows by team.
                bool isTeamRoping = events.Any(e => e.EventId == EventIds.TRHD || e.EventId == EventIds.TRHL);

                if (IsAverageMode)
                {
                    var allAggData = new List<AggregateData>();
                    // Runs one aggregate query per event config and pools all the results, so TRHD
                    // and TRHL rows of the same team can be grouped together below. ActiveRodeoID
                    // must hold a value; otherwise .Value throws and the catch logs it.
                    foreach (var eventConfig in events)
                    {
                        var aggData = await _aggregateDataService.GetAggregates(ActiveRodeoID.Value, eventConfig.EventId, false);
                        allAggData.AddRange(aggData);
                    }

                    if (isTeamRoping)
                    {
                        // Team membership of type Event, used to map each aggregate row's member
                        // to a team.
                        var teamMembers = await _teamService.GetTeamMembersForRodeo(ActiveRodeoID.Value, TeamTypeIds.Event);
                        // Rows are grouped by the member's team, and the first matching team row
                        // decides the group. A member with no team row gets a key of its own from
                        // the negated aggregate id, e.g. id 57 becomes -57, so that row stays
                        // alone.
                        var groups = allAggData.GroupBy(a => 
                        {
                            var tm = teamMembers.FirstOrDefault(x => x.MemberId == a.MemberId);
                            return tm != null ? tm.TeamId : -a.AggregateDataId;
                        }).ToList();

                        foreach (var g in groups)
                        {
                            var header = g.FirstOrDefault(a => a.EventId == EventIds.TRHD);
                            var heel = g.FirstOrDefault(a => a.EventId == EventIds.TRHL);

                            // Groups holding no TRHD or TRHL row add nothing, so aggregates of
                            // other events in a team-roping selection are not listed.
                            if (header != null || heel != null)
                            {
                                var head = g.FirstOrDefault(a => a.EventId == EventIds.TRHD);
                                var hele = g.FirstOrDefault(a => a.EventId == EventIds.TRHL);

                                // A group with both sides becomes one item. If a group holds more
                                // than one row of the same event, only the first of each is used.
                                if (head != null && hele != null)
                                {
                                    // Id, money and score come from the TRHD row only. The TRHL
                                    // row's ids are kept as the partner so Save writes the same
                                    // amounts to it.
                                    PayoutItems.Add(new PayoutItemModel
                                    {
                                        Id = head.AggregateDataId,
                                        MemberId = head.MemberId,
                                        PartnerId = hele.AggregateDataId,
                                        PartnerMemberId = hele.MemberId,
                                        ContestantName = $"{(head.Member as MemberBase)?.GetNickname()}{Environment.NewLine}{(hele.Member as MemberBase)?.GetNickname()}",
                                        PayoffMoney = head.PayoffMoney,
                                        GroundMoney = head.GroundMoney ?? 0,
                                        IsAverage = true,
                                        Score = $"{head.SummaryScore:F2}/{head.NumberScores}"
                                    });
                                }
                                else if (head != null)
                                {
                                    // A lone TRHD row is listed without a partner, so in average
                                    // mode Save stores it under the first event config's id.
                                    PayoutItems.Add(new PayoutItemModel
                                    {
                                        Id = head.AggregateDataId,
                                        MemberId = head.MemberId,
                                        ContestantName = (head.Member as MemberBase)?.GetNickname() ?? "Unknown",
                                        PayoffMoney = head.PayoffMoney,
                                        GroundMoney = head.GroundMoney ?? 0,
                                        IsAverage = true,
                                        Score = $"{head.SummaryScore:F2}/{head.NumberScores}"
                                    });
                                }
                                else if (hele != null)
                                {
                                    // Same as the lone TRHD case, using the TRHL row.
                                    PayoutItems.Add(new PayoutItemModel
                                    {
                                        Id = hele.AggregateDataId,
                                        MemberId = hele.MemberId,
                                        ContestantName = (hele.Member as MemberBase)?.GetNickname() ?? "Unknown",
                                        PayoffMoney = hele.PayoffMoney,
                                        GroundMoney = hele.GroundMoney ?? 0,
                                        IsAverage = true,
                                        Score = $"{hele.SummaryScore:F2}/{hele.NumberScores}"
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside team roping, every aggregate row is listed on its own, sorted by
                        // Place across all pooled event configs. Names come from GetName rather
                        // than the nickname used for teams.
                        foreach (var ag in allAggData.OrderBy(x => x.Place))
                        {
                            // Score shows the summary score with two decimals and the number of
                            // scores, e.g. 14.5 over 2 scores reads 14.50/2.
                            PayoutItems.Add(new PayoutItemModel
                            {
                                Id = ag.AggregateDataId,
                                ContestantName = (ag.Member as MemberBase)?.GetName() ?? "Unknown",
                                PayoffMoney = ag.PayoffMoney,
                                GroundMoney = ag.GroundMoney ?? 0,
                                IsAverage = true,
                                MemberId = ag.MemberId,
                                Score = $"{ag.SummaryScore:F2}/{ag.NumberScores}"
                            });
                        }
                    }
                }
                else
                {
                    // Go-round mode needs a competition. Returning here still runs the finally
                    // block, so IsLoading is reset.
                    if (EventCompetitionSelection.SelectedCompetition == null) 
                        return;
                    
                    int competitionEventId = EventCompetitionSelection.SelectedCompetition.CompetitionEventId;
                    int goNumber = EventCompetitionSelection.SelectedGo;
                    
                    var eventSelectionId = EventCompetitionSelection.SelectedRodeoEvent.EventSelection.EventSelectionID;
                    
                    // Fetches one go round of the selected competition event.
                    // ShowAllContestantsInGo is forwarded, and the other flags are fixed.
                    var goData = await _goRoundService.GetGoRoundData(
                        ActiveRodeoID.Value, 
                        eventSelectionId, 
                        null, 
                        competitionEventId, 
                        goNumber,
                        true, 
                        true,
                        false, 
                        ShowAllContestantsInGo,
                        true); 

                    // First() needs at least one row; an empty result throws, and the catch only
                    // logs it. When the first row carries the no-qualified-rides placeholder, the
                    // rows are listed one by one in the final branch instead of being paired.
                    if (isTeamRoping && goData.First().Contestant != " (* No Qualified Rides *) ")
                    {
                        if (!ShowAllContestantsInGo)
                        {
                            // When not showing all contestants, the opposite side is fetched for
                            // the same competition and appended, so both partners can be grouped.
                            // TRHL is chosen for a TRHD selection and TRHD otherwise.
                            var targetEvent = EventCompetitionSelection.SelectedCompetition.EventId == EventIds.TRHD 
                                ? EventIds.TRHL 
                                : EventIds.TRHD;
                                
                            // First() throws if the competition has no event for the opposite
                            // side. This overwrites only the local competitionEventId; Save and
                            // Reset still use the selected competition's id.
                            competitionEventId = EventCompetitionSelection.AllCompetitionEventsCollection
                                .First(x => x.CompetitionId == EventCompetitionSelection.SelectedCompetition.CompetitionId && x.EventId == targetEvent).CompetitionEventId;
                                
                            var teamGoData = await _goRoundService.GetGoRoundData(
                                ActiveRodeoID.Value, 
                                eventSelectionId, 
                                null, 
                                competitionEventId, 
                                goNumber,
                                true, 
                                true,
                                false, 
                                ShowAllContestantsInGo,
                                true);
                                
                            goData = goData.Concat(teamGoData).ToList();
                        }

                        // Rows are grouped by TeamId when it is positive, and otherwise by the
                        // negated ride result id. For example, a team-less RideResultId 12 is
                        // keyed as -12 and stays single.
                        var teamGroups = goData.GroupBy(x => x.TeamId > 0 ? (object)x.TeamId : (object)(-x.RideResultId)).ToList();
                        
                        foreach (var g in teamGroups)
                        {
                            var header = g.FirstOrDefault(x => x.EventId == EventIds.TRHD);
                            var heel = g.FirstOrDefault(x => x.EventId == EventIds.TRHL);

                            // A pair becomes one item led by the TRHD row, which supplies the day,
                            // payoff and ground money, score and turnout shown. The TRHL row's ids
                            // are kept as the partner for Save.
                            if (header != null && heel != null)
                            {
                                PayoutItems.Add(new PayoutItemModel
                                {
                                    Id = header.RideResultId,
                                    MemberId = header.MemberId,
                                    PartnerId = heel.RideResultId,
                                    PartnerMemberId = heel.MemberId,
                                    ContestantName = $"{header.Contestant}{Environment.NewLine}{heel.Contestant}",
                                    DayMoney = header.DayMoney,
                                    PayoffMoney = header.PayoffMoney,
                                    GroundMoney = header.GroundMoney,
                                    IsAverage = false,
                                    Score = header.Score,
                                    Turnout = header.Turnout
                                });
                            }
                            else
                            {
                                // A group lacking either side lists each of its rows separately. A
                                // team with two rows of the same event therefore shows both rows,
                                // unpaired.
                                foreach (var man in g)
                                {
                                    PayoutItems.Add(new PayoutItemModel
                                    {
                                        Id = man.RideResultId,
                                        ContestantName = man.Contestant,
                                        DayMoney = man.DayMoney,
                                        PayoffMoney = man.PayoffMoney,
                                        GroundMoney = man.GroundMoney,
                                        IsAverage = false,
                                        MemberId = man.MemberId,
                                        Score = man.Score,
                                        Turnout = man.Turnout
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-team events, or a go round whose first row is the placeholder, list
                        // every returned row as it is.
                        foreach (var rr in goData)
                        {
                            PayoutItems.Add(new PayoutItemModel
                            {
                                Id = rr.RideResultId,
                                ContestantName = rr.Contestant,
                                DayMoney = rr.DayMoney,
                                PayoffMoney = rr.PayoffMoney,
                                GroundMoney = rr.GroundMoney,
                                IsAverage = false,
                                MemberId = rr.MemberId,
                                Score = rr.Score,
                                Turnout = rr.Turnout
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load failures are only logged. The user sees no message, and the list keeps any
                // rows added before the failure.
                Jalranor.Common.Logging.LoggerService.Instance.Error(ex, "Error loading manual payout data", null);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Writes the edited amounts and marks the selection as manually overridden. Nothing
        /// happens when the list is empty or the user does not answer Yes to the warning.
        /// </summary>
        public async Task Save()
        {
            if (!PayoutItems.Any()) return;

            if (MessageBox.Show(
                "Warning: This will overwrite existing payouts and prevent automatic recalculations for this selection. Are you sure you want to proceed?",
                "Confirm Manual Payout Entry",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            IsLoading = true;
            try
            {
                if (IsAverageMode)
                {
                    // Average payoffs are saved against the first event config of the rodeo event.
                    // For a team item, the lead row is saved under TRHD and the partner under
                    // TRHL, whatever that first config is.
                    var eventConfigEntity = EventCompetitionSelection.SelectedRodeoEvent.Events.FirstOrDefault();
                    if (eventConfigEntity != null)
                    {
                        var payoffs = new List<AggregateDataPayoffModel>();
                        foreach (var item in PayoutItems)
                        {
                            payoffs.Add(new AggregateDataPayoffModel
                            {
                                AggregateDataId = item.Id,
                                MemberId = item.MemberId,
                                PayoffMoney = item.PayoffMoney,
                                GroundMoney = item.GroundMoney,
                                EventId = item.PartnerId.HasValue ? EventIds.TRHD : eventConfigEntity.EventId
                            });

                            // The partner row repeats the lead row's payoff and ground money.
                            // PartnerMemberId is read with .Value; LoadData sets it whenever it
                            // sets PartnerId.
                            if (item.PartnerId.HasValue)
                            {
                                payoffs.Add(new AggregateDataPayoffModel
                                {
                                    AggregateDataId = item.PartnerId.Value,
                                    MemberId = item.PartnerMemberId.Value,
                                    PayoffMoney = item.PayoffMoney,
                                    GroundMoney = item.GroundMoney,
                                    EventId = EventIds.TRHL
                                });
                            }
                        }
                        await _aggregateDataService.SaveAveragePayoffsAsync(payoffs);
                        
                        // The overwritten flag is set on the stored record of the first event
                        // config. If that record is missing, the flag is skipped, but the payoffs
                        // above are already saved.
                        var dbEventConfig = await _eventConfigurationService.GetEventConfigForRodeoEventAsync(ActiveRodeoID.Value, eventConfigEntity.EventId);
                        if (dbEventConfig != null)
                        {
                            dbEventConfig.IsAveragePayoutOverwritten = true;
                            await _eventConfigurationService.UpdateEventConfig(dbEventConfig);
                        }
                    }
                }
                else
                {
                    // Relies on SelectedCompetition being set. Its id, not the partner event's id
                    // fetched for team roping, is the one that receives the overwritten flag.
                    int compEvtId = EventCompetitionSelection.SelectedCompetition.CompetitionEventId;
                    
                    var results = new List<RideResultPayoffModel>();
                    foreach (var item in PayoutItems)
                    {
                        results.Add(new RideResultPayoffModel
                        {
                            RideResultId = item.Id,
                            MemberId = item.MemberId,
                            DayMoney = item.DayMoney,
                            PayoffMoney = item.PayoffMoney,
                            GroundMoney = item.GroundMoney
                        });

                        // Partner rows repeat the lead row's day, payoff and ground money, so both
                        // ropers of a team get the same amounts.
                        if (item.PartnerId.HasValue)
                        {
                            results.Add(new RideResultPayoffModel
                            {
                                RideResultId = item.PartnerId.Value,
                                MemberId = item.PartnerMemberId.Value,
                                DayMoney = item.DayMoney,
                                PayoffMoney = item.PayoffMoney,
                                GroundMoney = item.GroundMoney
                            });
                        }
                    }
                    // Payoffs are written before the flag. If fetching or updating the competition
                    // event fails, the amounts stay saved and the catch reports an error.
                    await _rideResultService.SavePayoffs(results);
                    
                    var ce = await _competitionEventService.GetCompetitionEvent(compEvtId);
                    if (ce != null)
                    {
                        ce.IsPayoutOverwritten = true;
                        await _competitionEventService.AddOrUpdateCompetitionEvent(ce);
                    }
                }

                AddMessage(MessageType.Success, "Manual payouts saved successfully.", "");
            }
            catch (Exception ex)
            {
                Jalranor.Common.Logging.LoggerService.Instance.Error(ex, "Error saving manual payouts", null);
                AddMessage(MessageType.Error, "Error saving manual payouts.", "");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Clears the overwritten flag, asks the payoff calculation service to recompute, then
        /// reloads. It only asks for confirmation, so it runs even when the list is empty.
        /// </summary>
        public async Task Reset()
        {
            if (MessageBox.Show(
                "Are you sure you want to reset the manual payouts? This will remove the override flag and recalculate the payouts based on the original scores.",
                "Confirm Reset",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            IsLoading = true;
            try
            {
                if (IsAverageMode)
                {
                    var eventConfigEntity = EventCompetitionSelection.SelectedRodeoEvent.Events.FirstOrDefault();
                    if (eventConfigEntity != null)
                    {
                        var dbEventConfig = await _eventConfigurationService.GetEventConfigForRodeoEventAsync(ActiveRodeoID.Value, eventConfigEntity.EventId);
                        if (dbEventConfig != null)
                        {
                            dbEventConfig.IsAveragePayoutOverwritten = false;
                            await _eventConfigurationService.UpdateEventConfig(dbEventConfig);
                        }
                        
                        // Recalculates the selected competition event, or otherwise the first
                        // competition event whose event id matches the first event config. With
                        // neither, the flag is cleared but nothing is recalculated.
                        int? compEvtId = EventCompetitionSelection.SelectedCompetition?.CompetitionEventId 
                            ?? EventCompetitionSelection.AllCompetitionEventsCollection?.FirstOrDefault(ce => ce.EventId == eventConfigEntity.EventId)?.CompetitionEventId;
                            
                        if (compEvtId.HasValue)
                        {
                            await _payoffCalculationService.CalculateAndSavePayoffForEventAsync(ActiveRodeoID, compEvtId.Value);
                        }
                    }
                }
                else
                {
                    // Without a competition it returns before touching anything; finally still
                    // resets IsLoading, and no message is shown.
                    if (EventCompetitionSelection.SelectedCompetition == null) return;
                    int compEvtId = EventCompetitionSelection.SelectedCompetition.CompetitionEventId;
                    
                    // The competition event's flag is cleared and saved before the recalculation
                    // call for the same id.
                    var ce = await _competitionEventService.GetCompetitionEvent(compEvtId);
                    if (ce != null)
                    {
                        ce.IsPayoutOverwritten = false;
                        await _competitionEventService.AddOrUpdateCompetitionEvent(ce);
                    }
                    
                    await _payoffCalculationService.CalculateAndSavePayoffForEventAsync(ActiveRodeoID, compEvtId);
                }

                // LoadData clears IsLoading in its own finally, so the busy flag drops before the
                // message. Load errors are logged inside LoadData and never reach this catch, so
                // the success message still appears.
                await LoadData();
                AddMessage(MessageType.Success, "Manual payouts reset and recalculated successfully.", "");
            }
            catch (Exception ex)
            {
                Jalranor.Common.Logging.LoggerService.Instance.Error(ex, "Error resetting manual payouts", null);
                AddMessage(MessageType.Error, "Error resetting manual payouts.", "");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Any competition change reloads the grid for the new selection.
        /// </summary>
        public async Task Handle(EventCompetitionChangedEvent message)
        {
            await LoadData();
        }
        
        /// <summary>
        /// Closes the screen through Caliburn's TryClose.
        /// </summary>
        public void Close()
        {
            TryClose();
        }
    }
}
