/*
 * Drives a dialog that trades one of a contestant's event entries into a slot in another eligible
 * competition, and undoes such a trade. LoadData must run first. It creates the undo list and
 * loads the member and their entries. Selecting the first entry starts a chain: eligible
 * competitions are fetched, the first becomes the target, and that target's entries in the same go
 * are loaded and grouped into single or team rows for the grid. Save validates through the trade
 * service, asks about warnings, trades each matching entry and reloads. When the selected target
 * was the destination of a recorded trade, Save and the button text switch to Undo instead.
 */
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EventEntry = Jalranor.SecretarySystem.Data.Local.Entity.EventEntry;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class ContestantTradeViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Display model for the member; LoadData fills its Contestant and Events.
        /// </summary>
        private ContestantViewModel _contestant;
        /// <summary>
        /// Member whose entries are being traded; LoadData requires a value above zero.
        /// </summary>
        private int _memberId;
        /// <summary>
        /// Target competition chosen from the eligible list, exposed as SelectedRodeoEvent.
        /// </summary>
        private Competition _selectedCompetitionTo;
        private EventEntry _selectedEventEntry;
        /// <summary>
        /// The member's own entry being traded away, exposed as SelectedContestantEventEntry.
        /// </summary>
        private EventEntry _selectedContestantEvent;
        private List<EventEntry> _contestantEventEntries;
        private BindableCollection<Competition> _rodeoEvents;
        /// <summary>
        /// Name of the team-roping partner; LoadData sets it only when a partner is found, as it
        /// does TeamLabel.
        /// </summary>
        private string _placementDisplay;
        private string _teamLabel;
        /// <summary>
        /// Grid rows built by PopulateEventEntryTeams from the target entries; team rows carry both
        /// partners.
        /// </summary>
        private BindableCollection<ContestantHoldBackModel> _contestantModels;
        private ContestantHoldBackModel _selectedContestantModel;

        public ContestantTradeViewModel(IContestantService contestantService, 
                                        ICompetitionService competitionService, 
                                        IContestantEventService contestantEventService, 
                                        ICompetitionEventService competitionEventService,
                                        ITradeService tradeService, 
                                        IEventEntryService eventEntryService, 
                                        ITeamService teamService)
        {
            ContestantService = contestantService;
            CompetitionService = competitionService;
            ContestantEventService = contestantEventService;
            CompetitionEventService = competitionEventService;
            TradeService = tradeService;
            EventEntryService = eventEntryService;
            TeamService = teamService;

            // The contestant display model comes from the IoC container, not from the constructor
            // parameters. The collections are created here so the loaders can clear and fill them
            // before anything else assigns them.
            Contestant = IoC.Get<ContestantViewModel>();
            EventEntries = new BindableCollection<EventEntry>();
            RodeoEvents = new BindableCollection<Competition>();
            ContestantModels = new BindableCollection<ContestantHoldBackModel>();
        }

        private IContestantService ContestantService { get;  }
        private ICompetitionService CompetitionService { get;  }
        private IContestantEventService ContestantEventService { get;  }
        private ICompetitionEventService CompetitionEventService { get; }
        private IEventEntryService EventEntryService { get; }
        private ITradeService TradeService { get; }
        private ITeamService TeamService { get; }
        /// <summary>
        /// Falls back to 0 when no active rodeo is set. The trade and entry lookups pass this
        /// value, while LoadData and PopulateEventEntryTeams read ActiveRodeoID directly.
        /// </summary>
        private int ActiveRodeoId => ActiveRodeo?.RodeoId ?? 0;

        //Properties
        public int MemberId
        {
            get => _memberId;
            set
            {
                _memberId = value;
                NotifyOfPropertyChange(() => MemberId);
            }
        }

        public ContestantViewModel Contestant
        {
            get => _contestant;
            set
            {
                _contestant = value;
                NotifyOfPropertyChange(() => Contestant);
            }
        }

        public string PlacementDisplay
        {
            get => _placementDisplay;
            set
            {
                _placementDisplay = value;
                NotifyOfPropertyChange(() => PlacementDisplay);
            }
        }

        public string TeamLabel
        {
            get => _teamLabel;
            set
            {
                _teamLabel = value;
                NotifyOfPropertyChange(() => TeamLabel);
            }
        }

        public BindableCollection<Competition> RodeoEvents
        {
            get => _rodeoEvents;
            set
            {
                _rodeoEvents = value;
                NotifyOfPropertyChange(() => RodeoEvents);
            }
        }

        public BindableCollection<ContestantHoldBackModel> ContestantModels
        {
            get => _contestantModels;
            set
            {
                _contestantModels = value;
                NotifyOfPropertyChange(() => ContestantModels);
            }
        }
        public ContestantHoldBackModel SelectedContestantModel
        {
            get => _selectedContestantModel;
            set
            {
                _selectedContestantModel = value;
                NotifyOfPropertyChange(() => SelectedContestantModel);
            }
        }

       
        public BindableCollection<EventEntry> EventEntries { get; set; }

        /// <summary>
        /// Changing the target entry re-evaluates both the Save guard and the button text, because
        /// CheckForUndo compares this entry's member against PreviousTrade.
        /// </summary>
        public EventEntry SelectedEventEntry
        {
            get => _selectedEventEntry;
            set
            {
                _selectedEventEntry = value;
                NotifyOfPropertyChange(() => SelectedEventEntry);
                NotifyOfPropertyChange(() => CanSave);
                NotifyOfPropertyChange(() => SaveText);
            }
        }

        /// <summary>
        /// Setting the target competition immediately reloads the target grid through
        /// LoadContestants; null clears the grid and loads nothing.
        /// </summary>
        public Competition SelectedRodeoEvent
        {
            get => _selectedCompetitionTo;
            set
            {
                _selectedCompetitionTo = value;
                NotifyOfPropertyChange(() => SelectedRodeoEvent);
                LoadContestants();
                NotifyOfPropertyChange(() => CanSave);
            }
        }
         

        /// <summary>
        /// A non-null source entry starts the load of eligible competitions; setting null leaves
        /// the competition list as it was.
        /// </summary>
        public EventEntry SelectedContestantEventEntry
        {
            get => _selectedContestantEvent;
            set
            {
                _selectedContestantEvent = value;
                NotifyOfPropertyChange(() => SelectedContestantEventEntry);
                if (_selectedContestantEvent != null)
                {
                    LoadCompetitions();
                }
            }
        }

        public List<EventEntry> ContestantEventEntries
        {
            get => _contestantEventEntries;
            set
            {
                _contestantEventEntries = value;
                NotifyOfPropertyChange(() => ContestantEventEntries);
            }
        }

        /// <summary>
        /// Caliburn.Micro uses this as the guard for the Save action, so saving needs both a target
        /// competition and a target entry.
        /// </summary>
        public bool CanSave => SelectedRodeoEvent != null && SelectedEventEntry != null;

        public bool CanCancel => true;
        /// <summary>
        /// Trade records that Undo reverses. LoadData creates the list empty and LoadContestants
        /// refills it from server history, so it is null until LoadData has run.
        /// </summary>
        public List<TradeHistory> PreviousTrade { get; private set; }

        public string SaveText
        {
            get
            {
                // For example, if the selected target entry's member is the destination of a
                // recorded trade, the button reads Undo and Save performs Undo.
                if (CheckForUndo())
                {
                    return "Undo";
                }
                return "Save";
            }
        }

        /// <summary>
        /// The row argument is not read; Save acts on the current SelectedEventEntry and
        /// SelectedContestantModel.
        /// </summary>
        public Task RowSelect(EventEntry entry)
        {
            return Save();
        }
        
        public async Task SaveTradeEnter(KeyEventArgs keyArgs)
        {
            if (keyArgs.Key == Key.Return)
            {
                await Save();
            }
        }

        public async Task Save()
        {
            try
            {
                // Undo takes precedence: the same action reverses the recorded trades when the
                // target member matches one of them.
                if (CheckForUndo())
                {
                    await Undo();
                    return;
                }

                // Validation uses the member, the source entry's competition event and the target
                // entry id. A failure stops the trade; warnings need a yes from the user.
                var validate = await TradeService.GetDataAndValidateTradeAsync(MemberId, SelectedContestantEventEntry.CompetitionEvent, SelectedEventEntry.EventEntryId);

                var continueTrade = true;
                if (!validate.Success)
                {
                    ShowMessage($"The trade cannot be executed for the following reason:\r\n\r\n{validate.Message}");
                    continueTrade = false;
                }
                else if (validate.Warning)
                {
                    // With one warning the text reads "issue was found"; with three it reads
                    // "issues were found". The warnings are listed one per line.
                    var endingS = validate.WarningMessages.Count == 1 ? "" : "s";
                    var were = validate.WarningMessages.Count == 1 ? "was" : "were";
                    var messages = string.Join("\r\n", validate.WarningMessages);

                    var message = $"Are you sure you want to execute this trade? The following issue{endingS} {were} found:\r\n\r\n{messages}";

                    continueTrade = AskYesNoQuestion("Continue With Trade?", message);
                }

                if (continueTrade)
                {
                    
                    // The source entry is fetched again by id and stored on the target row before
                    // trading, so the trade works from the service's current data rather than the
                    // cached selection.
                    SelectedContestantModel.SourceEventEntry = await EventEntryService.Get(SelectedContestantEventEntry.EventEntryId);

                    var entries = new List<EventEntry> { SelectedContestantModel.SourceEventEntry };
                    if (SelectedContestantModel.IsTeam)
                    {
                        //we need to refresh the team non place contestant list here too
                        entries = await EventEntryService.GetRelatedByTeam(ActiveRodeoId, SelectedContestantModel.SourceEventEntry.TeamId.Value, SelectedContestantEventEntry.CompetitionEventId.Value);
                    }
                    //Perform the trade... The user has chosen to do so, we will forge forward
                    foreach (var entry in entries)
                    {
                        // Each source entry pairs with the target entry of the same event, e.g. a
                        // heading entry with the target's heading entry. A source entry with no
                        // match in the target row is not traded.
                        var newEntry = SelectedContestantModel.EventEntries.FirstOrDefault(e => e.CompetitionEvent.EventId == entry.CompetitionEvent.EventId);
                        if (newEntry != null)
                        {
                            await TradeService.Trade(entry, SelectedContestantEventEntry.CompetitionEvent, newEntry.EventEntryId, true);
                        }
                    }

                    // The dialog is reloaded and success shown only after every trade call
                    // returns. An exception midway skips both and goes to the handlers below.
                    await ClearTradeValues();
                    ShowMessage("Trade was successful");
                }
            }
            catch (ApplicationException ae)
            {
                // ApplicationException messages are shown as they are; any other exception is
                // logged and replaced by a generic message.
                ShowMessage($"The following error occurred.\r\n{ae.Message}");
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                ShowMessage("There was an unknown error saving the Trade.");
            }
        }

        /// <summary>
        /// Order matters: history is cleared before LoadData resets PreviousTrade; the entry
        /// LoadData selects then reloads the performances and, through them, the target grid, where
        /// LoadContestants rebuilds undo history from the server.
        /// </summary>
        private async Task ClearTradeValues()
        {
            PreviousTrade.Clear();
            //Reset contestant modesl
            ContestantEventEntries.Clear();
            await LoadData();
        }

        public async Task Undo()
        {
            try
            {
                // Each recorded trade is undone in list order: the member's own record first, then
                // the team partner's when LoadContestants found one.
                foreach (var th in PreviousTrade)
                {
                    await TradeService.Undo(th);
                }
                await ClearTradeValues();
                ShowMessage("Undo was successful");
            }
            catch (ApplicationException ae)
            {
                ShowMessage($"The following error occurred.\r\n{ae.Message}");
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                ShowMessage("There was an unknown error saving the Trade.");
            }
        }

        /// <summary>
        /// The service call is not awaited, and results arrive in a continuation. That continuation
        /// clears the list again before adding, so only the latest results remain.
        /// </summary>
        private async void LoadCompetitions()
        {
            RodeoEvents.Clear();

            if (SelectedContestantEventEntry != null)
            {
                TradeService.GetEligibleCompetitions(ActiveRodeoId, SelectedContestantEventEntry.CompetitionEvent)
                    .ContinueWith(callback =>
                    {
                        RodeoEvents.Clear();
                        RodeoEvents.AddRange(callback.Result);
                        // Choosing the first competition triggers LoadContestants through the
                        // setter. With no results the selection becomes null and the grid stays
                        // empty.
                        SelectedRodeoEvent = RodeoEvents.FirstOrDefault();
                        if (!callback.Result.Any())
                        {
                            EventAggregator.Publish(new ChangeStatusBarErrorTextEvent("No events found"));
                        }
                    });
            }
        }

        private void LoadContestants()
        {
            ContestantModels.Clear();
            
            // Both the target competition and the source entry are needed. The grid is already
            // cleared, so returning early leaves it empty.
            if (SelectedRodeoEvent == null || SelectedContestantEventEntry == null)
            {
                return;
            }

            // get all the event entry for the rodeo compeitition and this given contestants event that are in this go
            EventEntryService.GetByCompetition(new List<int> { SelectedRodeoEvent.CompetitionId }, new List<Common.Enum.EventIds>() { SelectedContestantEventEntry.CompetitionEvent.EventId }, null)
                .ContinueWith(async callback =>
                {
                    // The continuation body is async, so ContinueWith yields a nested task. Unwrap
                    // lets the final OnlyOnFaulted continuation log exceptions thrown anywhere in
                    // this body.
                    EventEntries.Clear();
                    // Only entries in the same go as the source entry are kept; e.g. a source in
                    // go 2 keeps only the go 2 entries of the target competition.
                    EventEntries.AddRange(callback.Result.Where(x => x.GoNumber == SelectedContestantEventEntry.GoNumber));

                    if (EventEntries.FirstOrDefault() != null)
                    {
                        await PopulateEventEntryTeams();
                    }
                    // This message depends on the unfiltered result. A competition whose entries
                    // are all in other goes therefore shows an empty grid without the message.
                    if (!callback.Result.Any())
                    {
                        EventAggregator.Publish(new ChangeStatusBarErrorTextEvent("No contestants found."));
                    }

                    // By default the first target entry and row are selected. If server history
                    // records a trade for this member, event and competition, it becomes the undo
                    // list and the destination member's entry is selected, which switches Save to
                    // Undo.
                    var history = TradeService.GetTradeHistory(ActiveRodeoId, SelectedRodeoEvent.CompetitionId, MemberId, SelectedContestantEventEntry.CompetitionEvent.EventId);
                    SelectedEventEntry = EventEntries.FirstOrDefault();
                    SelectedContestantModel = ContestantModels.FirstOrDefault();
                    if (history != null)
                    {
                        //prepare for undo
                        PreviousTrade.Clear();
                        PreviousTrade.Add(history);
                        if (SelectedContestantEventEntry.TeamId.HasValue)
                        {
                            // For a team source entry the partner's own trade history is added as
                            // well. This is awaited, so that record is in the list before the
                            // selection below.
                            await EventEntryService.GetRelatedByTeam(ActiveRodeoId, SelectedContestantEventEntry.TeamId.Value, SelectedContestantEventEntry.CompetitionEventId.Value).ContinueWith(teamEntries =>
                            {
                                var relatedTeamEntryForTrade = teamEntries.Result.FirstOrDefault(t => t.EventEntryId != SelectedContestantEventEntry.EventEntryId);
                                if (relatedTeamEntryForTrade != null)
                                {
                                    var personHistory = TradeService.GetTradeHistory(ActiveRodeoId, SelectedRodeoEvent.CompetitionId, relatedTeamEntryForTrade.MemberId ?? 0, relatedTeamEntryForTrade.CompetitionEvent.EventId);
                                    if (personHistory != null)
                                    {
                                        PreviousTrade.Add(personHistory);
                                    }
                                }
                            });
                        }
                        var entry = EventEntries.FirstOrDefault(e => e.MemberId == history.DestinationMemberId);
                        if (entry != null)
                        {
                            SelectedEventEntry = entry;
                            // The selected row is the one whose members include the selected
                            // entry's member.
                            SelectedContestantModel = ContestantModels.FirstOrDefault(c => c.Members.Contains(SelectedEventEntry.Member));
                        }
                    }
                }).Unwrap().ContinueWith(t => LoggerService.Instance.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Builds rows from the target entries in their order, after clearing the grid. Each team
        /// row carries all team entries for that competition event, so Save can trade every
        /// partner.
        /// </summary>
        private async Task PopulateEventEntryTeams()
        {
            ContestantModels.Clear();
            
            foreach (var e in EventEntries)
            {
                //we are going to create the contstantholdbackmodel objects for the grid from the event entries
                var cModel = new ContestantHoldBackModel();
                cModel.RodeoId = ActiveRodeoID.Value;
                if (e.EventTeam != null)
                {
                    cModel.IsTeam = true;
                    var teamMember = await CheckForTRTeam(e);
                    // For a team-roping team the partner found by CheckForTRTeam fills the Heading or
                    // Heeling side and this entry's member fills the other side; with no partner
                    // found (any other team type) this entry's member fills both sides.
                    cModel.Primary = teamMember?.EventId == Common.Enum.EventIds.TRHD ? teamMember.Member : e.Member;
                    cModel.Second = teamMember?.EventId == Common.Enum.EventIds.TRHL ? teamMember.Member : e.Member;
                    cModel.Members = new List<Member> { cModel.Primary, cModel.Second };
                    // The team row keeps every entry of the team in this competition event; Save
                    // matches these by event id against the source entries.
                    cModel.EventEntries = await EventEntryService.GetRelatedByTeam(ActiveRodeoID.Value, e.TeamId.Value, e.CompetitionEventId.Value);
                    cModel.CompetitionPosition = e.CompetitionPosition;
                    ContestantModels.Add(cModel);
                }
                else
                {
                    // Non-team entries without a member are skipped, so the grid can hold fewer
                    // rows than EventEntries; team entries are kept whether or not they have a
                    // member.
                    if (e.Member == null)
                    {
                        continue;
                    }

                    cModel.IsTeam = false;
                    cModel.Primary = e.Member;
                    cModel.Members = new List<Member> { cModel.Primary };
                    cModel.EventEntries = new List<EventEntry> { e };
                    cModel.CompetitionPosition = e.CompetitionPosition;

                    ContestantModels.Add(cModel);
                }
               
            }
            
        }

        /// <summary>
        /// True only when a target entry is selected and its member is the destination of a
        /// recorded trade; PreviousTrade must already exist.
        /// </summary>
        private bool CheckForUndo()
        {
            return SelectedEventEntry != null && PreviousTrade.Any(t => t.DestinationMemberId == SelectedEventEntry.MemberId);
        }

        public async Task LoadData()
        {
            // If the rodeo is null or negative, or the member id is not above zero, the dialog
            // shows a message and moves to the matching selection view instead of loading.
            if (ActiveRodeoID == null || ActiveRodeoID < 0)
            {
                ShowMessage("Rodeo Not Selected", "A rodeo has not been selected.");
                this.ChangeView<SelectRodeoViewModel>();
                return;
            }

            if (MemberId <= 0)
            {
                ShowMessage("Contestant Not Selected", "A contestant has not been selected");
                this.ChangeView<ContestantListViewModel>();
                return;
            }

            
            // A fresh undo list replaces the old one before anything is loaded.
            PreviousTrade = new List<TradeHistory>();
            Contestant.Contestant = await ContestantService.GetMember(ActiveRodeoID.Value, MemberId);
            ContestantEventEntries = await EventEntryService.GetEventsForContestant(ActiveRodeoID.Value, MemberId);
            var eventList = string.Empty;
            TeamMember teamMember = null;
            foreach(var e in ContestantEventEntries)
            {
                // A code is appended with a trailing comma only when the text so far does not
                // already contain it. For example, entries BB, SB, BB give "BB,SB,", which TrimEnd
                // turns into "BB,SB".
                if (!eventList.Contains(e.CompetitionEvent.Event.Code))
                    eventList = $"{eventList}{e.CompetitionEvent.Event.Code},";

                if (e.TeamId.HasValue)
                {
                    // Each team entry overwrites teamMember, so the label below follows the last
                    // team entry. This includes null when that entry has no team-roping partner.
                    teamMember = await CheckForTRTeam(e);
                }
            }
            Contestant.Events = eventList.TrimEnd(',');
            // Selecting the first entry starts the competition load without awaiting it, so focus
            // is set before the target grid fills.
            SelectedContestantEventEntry = ContestantEventEntries.FirstOrDefault();
            if (teamMember != null)
            {
                this.PlacementDisplay = teamMember.Member.GetName();
                // Partner sequence number 1 reads "Team Header"; any other number reads "Team
                // Heeler".
                this.TeamLabel = $"Team {(teamMember.SequenceNumber == 1 ? "Header" : "Heeler")}";
            }
            

            Helpers.FocusManager.SetFocus(this, "ContestantEvents");
        }

        /// <summary>
        /// Returns the other member of a team-roping (event) team for this entry, or null when the
        /// entry has no team, the team is not an event team, or no other member is found.
        /// </summary>
        private async Task<TeamMember> CheckForTRTeam(EventEntry ce)
        {
            TeamMember teamMember = null;
            if (ce.TeamId.HasValue)
            {
                if (TeamService.GetTeamType(ce.TeamId.Value) == Common.Enum.TeamTypeIds.Event)
                {
                    // Other members are those whose MemberId differs from the entry's own, so the
                    // entry needs a member id here.
                    teamMember = (await TeamService.GetTeamMembersForTeam(ce.TeamId)).Where(t => t.MemberId != ce.MemberId.Value).FirstOrDefault();
                }
            }
            return teamMember;
        }

        /// <summary>
        /// Closing, like Cancel, is never blocked.
        /// </summary>
        bool IDialogViewModel.CanClose => true;
    }
}
