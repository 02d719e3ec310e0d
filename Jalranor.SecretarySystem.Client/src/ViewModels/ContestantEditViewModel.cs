/*
 * Backs the edit form for one contestant at a rodeo. Assigning Model snapshots the incoming record
 * into OriginalModel, looks up the member's team and partner, and fills the hometown and circuit
 * fields the form binds to. LoadData fills Teams once per RodeoId. SetSelectedTeam matches the
 * original team id against that list, so it only finds a team once both Model and LoadData have
 * run. Save checks the contestant number and writes the edited Model and team through the
 * services; Cancel restores the snapshot, and EditEvents opens the contestant's event entries in a
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using MemberBase = Jalranor.SecretarySystem.Data.Local.Entity.MemberBase;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Save returns at once while the inherited HasErrors reports errors, so no service call
    /// happens with an invalid form.
    /// </summary>
    public class ContestantEditViewModel : ValidatingScreen<ContestantEditViewModel>
    {
        #region Fields

        private string _circuit;
        private ContestantViewModel _contestant;
        private int? _contestantNumber;
        /// <summary>
        /// The live record the form edits in place through Nickname and PublishName; it stays null
        /// until Model is first set, and those getters then return empty strings.
        /// </summary>
        private RodeoContestantModel _model;
        private int _rodeoId;
        private string _partnerName;
        private Circuit _selectedCircuit;
        private Team _selectedTeam;
        private BindableCollection<Team> _teams;
        private string _hometownCity;
        /// <summary>
        /// Read and written as SelectedState; it is filled from the contestant each time a non-null
        /// Model is assigned.
        /// </summary>
        private State _hometownState;
        private bool _showPartner;

        #endregion Fields

        #region Constructors

        public ContestantEditViewModel(IContestantService contestantService, IStateService stateService, ICircuitService circuitService,
            ITeamService teamService, IContestantEventService contestantEventService, IWindowManager windowManager)
        {
            ContestantService = contestantService;
            StateService = stateService;
            CircuitService = circuitService;
            TeamService = teamService;
            ContestantEventService = contestantEventService;
            WindowManager = windowManager;

            States = new BindableCollection<State>();
            Circuits = new BindableCollection<Circuit>();
            Teams = new BindableCollection<Team>();

            Title = "Update Contestant";
            Contestant = IoC.Get<ContestantViewModel>();
        }

        #endregion Constructors

        #region Properties

        private IContestantService ContestantService { get; }
        private IStateService StateService { get; }
        private ICircuitService CircuitService { get; }
        private ITeamService TeamService { get; }
        private IContestantEventService ContestantEventService { get; }
        private IWindowManager WindowManager { get; }

        public BindableCollection<State> States { get; set; }
        public BindableCollection<Circuit> Circuits { get; set; }

        public Circuit SelectedCircuit
        {
            // Resolves the circuit lazily from the cached field. When the contestant carries only
            // a CircuitId, the getter waits on the service task's Result and raises a change if it
            // found one. Any exception leaves the field null, so the getter returns null and the
            // lookup runs again on the next read.
            get
            {
                if (_selectedCircuit == null)
                {
                    //Contestant may have an id of the circuit instead of the entity
                    if (Model != null && Model.Contestant.Circuit == null && Model.Contestant.CircuitId.HasValue)
                    {
                        try
                        {
                            _selectedCircuit = CircuitService.GetById(Model.Contestant.CircuitId.Value).Result;
                            if (_selectedCircuit != null)
                            {
                                NotifyOfPropertyChange(() => SelectedCircuit);
                            }
                        }
                        catch (Exception)
                        {
                            _selectedCircuit = null;
                        }
                    }
                    else
                    {
                        // When Model is null this yields null, and the next read repeats the
                        // check.
                        _selectedCircuit = Model?.Contestant.Circuit;
                    }
                }
                return _selectedCircuit;
            }
            set
            {
                _selectedCircuit = value;
                NotifyOfPropertyChange(() => SelectedCircuit);
            }
        }

        public bool ShowPartner
        {
            get { return _showPartner;}
            set
            {
                _showPartner = value;
                NotifyOfPropertyChange(()=>ShowPartner);
            }
        }

        public int RodeoId
        {
            get { return _rodeoId; }
            set
            {
                // Only a changed id clears the list; setting the same id again keeps the loaded
                // teams, and LoadData then does nothing.
                if (_rodeoId != value)
                {
                    // A new rodeo's teams replace the old ones at the next LoadData.
                    Teams.Clear();
                }
                _rodeoId = value;
                NotifyOfPropertyChange(()=>RodeoId);
            }
        }

        public RodeoContestantModel OriginalModel { get; set; }

        #endregion Properties

        public RodeoContestantModel Model
        {
            get { return _model; }
            set
            {
                // Assigning null keeps the current model, snapshot and hometown fields, but the
                // change notifications below are still raised.
                if (value != null)
                {
                    //Make Copies
                    var team = TeamService.GetTeamForMember(RodeoId, value.Contestant.MemberId);
                    if (team != null)
                    {
                        value.TeamId = team.TeamId;
                        // The partner lookup completes later as a continuation, so PartnerName and
                        // ShowPartner may change after the setter has returned. With two or more
                        // members, the partner is the first one whose MemberId differs from this
                        // contestant's.
                        TeamService.GetTeamMembersForTeam(team.TeamId)
                                   .ContinueWith(members =>
                                   {
                                       if (members.Result.Count > 1)
                                       {
                                           //Get the other event entry
                                           var teamMember = members.Result.Where(x => x.MemberId != value.Contestant.MemberId).FirstOrDefault();
                                           PartnerName = teamMember.Member.PublishName;
                                           ShowPartner = true;
                                       }
                                       else
                                       {
                                           PartnerName = string.Empty;
                                           ShowPartner = false;
                                       }
                                   });
                    }
                    else
                    {
                        PartnerName = string.Empty;
                        ShowPartner = false;
                    }

                    // The snapshot is taken from the incoming value before _model is replaced. The
                    // contestant goes through its own Copy call, the same two-step copy Cancel
                    // uses.
                    OriginalModel = value.Copy(skipLetters: false);
                    OriginalModel.Contestant = value.Contestant.Copy(skipLetters: false);
                    // OriginalModel.TeamId was just taken from value.TeamId, which was overwritten
                    // above when the member has a team. If Teams is still empty because LoadData
                    // has not run, SelectedTeam ends up null.
                    SetSelectedTeam();

                    _model = value;
                    _hometownCity = _model.Contestant.HometownCity;
                    // The hometown state falls back in order: the contestant's state entity, then
                    // a lookup by HometownStateId, then StateIds.Texas. For example, with both
                    // state values null the lookup uses StateIds.Texas.
                    _hometownState = _model.Contestant.HometownState ?? StateService.GetByStateId(_model.Contestant.HometownStateId ?? StateIds.Texas);
                    _selectedCircuit = _model.Contestant.Circuit;
                }
                // These dependent properties read from _model, so the form refreshes all of them
                // after a new model is assigned.
                NotifyOfPropertyChange(() => Model);
                NotifyOfPropertyChange(() => SelectedCircuit);
                NotifyOfPropertyChange(() => SelectedCity);
                NotifyOfPropertyChange(() => SelectedStateCode);
                NotifyOfPropertyChange(() => Nickname);
            }
        }

        public Team SelectedTeam
        {
            get { return _selectedTeam; }
            set
            {
                _selectedTeam = value;
                NotifyOfPropertyChange(() => SelectedTeam);
            }
        }

        public BindableCollection<Team> Teams
        {
            get { return _teams; }
            set
            {
                _teams = value;
                NotifyOfPropertyChange(() => Teams);
            }
        }

        public State SelectedState
        {
            get { return _hometownState; }
            set
            {
                _hometownState = value;
                NotifyOfPropertyChange(()=>SelectedState);
            }
        }

        /// <summary>
        /// Reads the city from the model itself, not from _hometownCity, and gives an empty string
        /// when no model is set.
        /// </summary>
        public string SelectedCity
        {
            get
            {
                if (_model == null || _model.Contestant.HometownCity == string.Empty)
                {
                    return string.Empty;
                }

                return _model.Contestant.HometownCity;
            }
        }

        public string SelectedStateCode
        {
            get
            {
                if (_model == null || _model.Contestant.HometownState == null)
                {
                    return string.Empty;
                }

                return _model.Contestant.HometownState.Code;
            }
        }

        /// <summary>
        /// A plain text value kept apart from SelectedCircuit and the model; nothing in this class
        /// writes it into the contestant.
        /// </summary>
        public string Circuit
        {
            get { return _circuit; }
            set
            {
                _circuit = value;

                NotifyOfPropertyChange(() => Circuit);
            }
        }

        public int? ContestantNumber
        {
            get { return _contestantNumber; }
            set
            {
                _contestantNumber = value;
                NotifyOfPropertyChange(() => ContestantNumber);
            }
        }

        /// <summary>
        /// Writes straight into the live contestant, so only Cancel's restore from OriginalModel
        /// undoes an edit; with no model the write is ignored.
        /// </summary>
        public string Nickname
        {
            get { return _model != null ? _model.Contestant.Nickname : string.Empty; }
            set
            {
                if (_model == null)
                {
                    return;
                }

                _model.Contestant.Nickname = value;
                NotifyOfPropertyChange(() => Nickname);
            }
        }

        private string _activeEvents;
        public string ActiveEvents
        {
            get { return _activeEvents; }
            set
            {
                _activeEvents = value;
                NotifyOfPropertyChange(()=>ActiveEvents);
            }
        }

        public string PublishName
        {
            get { return _model != null ? _model.Contestant.PublishName : string.Empty; }
            set
            {
                if (_model == null)
                {
                    return;
                }

                _model.Contestant.PublishName = value;
                NotifyOfPropertyChange(() => PublishName);
            }
        }

        public ContestantViewModel Contestant
        {
            get { return _contestant; }
            set
            {
                _contestant = value;
                NotifyOfPropertyChange(() => Contestant);
            }
        }

        public string PartnerName
        {
            get { return _partnerName;}
            set
            {
                _partnerName = value;
                NotifyOfPropertyChange(()=>PartnerName);
            }
        }

        /// <summary>
        /// Copies RodeoId and the chosen team onto Model, asks about a contestant number that is
        /// already in use, updates the contestant, then records the team link. Any service error is
        /// shown to the user, and nothing already written is undone.
        /// </summary>
        public async Task Save()
        {
            if (HasErrors)
            {
                return;
            }

            try
            {
                // These are set before the number check, so they stay on Model even if the user
                // declines to continue.
                Model.RodeoId = RodeoId;
                Model.TeamId = SelectedTeam?.TeamId;
                //check if contestant number is already taken
                if (await ContestantEventService.CheckForContestantNumber(Model.RodeoId, Model.ContestantNumber, Model.Contestant.MemberId))
                {
                    var nextContestantNumber = await ContestantEventService.GetNextContestantNumber(Model.RodeoId);
                    // The question is asked only when the next free number is above zero;
                    // otherwise the save goes ahead. For example, if 12 is taken and the next free
                    // number is 30, the prompt names 30, and Yes still saves with 12.
                    if (nextContestantNumber > 0 && !AskYesNoQuestion("Contestant Update Error", "Contestant Number already taken. \nWould you like continue this task and assign this Contestant Number? \n(Next number is " + nextContestantNumber + ")"))
                    {
                        return;
                    }
                }
                // The contestant is updated whether or not a team is chosen; the team link and the
                // status-bar message follow only when SelectedTeam is set.
                await ContestantService.UpdateContestant(Model);

                if (SelectedTeam != null)
                {
                    await TeamService.UpdateTeamForMember(RodeoId, Model.Contestant.MemberId, SelectedTeam.TeamId, TeamTypeIds.Special);
                    var msg = $"Contestant {Model.Contestant.InvertedName} saved";
                    EventAggregator.PublishOnUIThread(new ChangeStatusBarInfoTextEvent(msg));
                }
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds Model from fresh copies of the snapshot, so OriginalModel itself is never
        /// edited. This needs Model to have been set at least once. The Model setter takes a new
        /// snapshot and may replace TeamId from the team lookup, so the original TeamId is put back
        /// afterwards before the team list selection is matched again.
        /// </summary>
        public void Cancel()
        {
            Model = OriginalModel.Copy(skipLetters: false);
            Model.Contestant = OriginalModel.Contestant.Copy(skipLetters: false);
            Model.TeamId = OriginalModel.TeamId;
            SetSelectedTeam();
            EventAggregator.Publish(new UpdateContestantVisibilityEvent(false));
        }

        /// <summary>
        /// Shows a new event dialog each pass and opens it again as long as the event view model
        /// reports the close status "NewEvent". A non-null dialog result switches to the contestant
        /// list.
        /// </summary>
        public void EditEvents()
        {
            var returnValue = "";

            //while loop to refresh the model if a new entry is added
            do
            {
                var eventViewModel = IoC.Get<ContestantEventViewModel>();
                eventViewModel.MemberId = Model.Contestant.MemberId;
                eventViewModel.ContestantNumber = Model.ContestantNumber;
                var dialogViewModel = IoC.Get<DialogViewModel>();
                // Closing the dialog runs the event view model's cancel handler.
                dialogViewModel.DoCloseMethod += eventViewModel.CancelButton;
                dialogViewModel.Content = eventViewModel;
                dialogViewModel.Title = eventViewModel.Title;
                dialogViewModel.ShowOkButton = false;
                dialogViewModel.ShowCancelButton = false;
                dialogViewModel.CancelButtonText = "Done";
                var result = WindowManager.ShowDialog(dialogViewModel);
                returnValue = eventViewModel.CloseStatus;
                if (result != null)
                {
                    this.ChangeView<ContestantListViewModel>();
                }
            } while (returnValue == "NewEvent");
        }

        /// <summary>
        /// Picks the entry in Teams whose TeamId equals the original team id. The predicate allows
        /// null entries because LoadData puts one at the front, and when no entry matches,
        /// SelectedTeam becomes null.
        /// </summary>
        private void SetSelectedTeam()
        {
            if (OriginalModel == null || !OriginalModel.TeamId.HasValue)
            {
                //No team currently assigned
                SelectedTeam = null;
                return;
            }

            //Get the team for this Team Member
            SelectedTeam = Teams.FirstOrDefault(t => t?.TeamId == OriginalModel.TeamId);
        }

        /// <summary>
        /// Raises the editing-mode event; LostFocus below raises the matching event with false.
        /// Neither awaits anything, so both run straight through.
        /// </summary>
        public async Task GotFocus()
        {
            EventAggregator.Publish(new EditingModeActiveEvent(true));
        }

        public async Task LostFocus()
        {
            EventAggregator.Publish(new EditingModeActiveEvent(false));
        }

        public async Task LoadData()
        {
            // Teams are loaded once per rodeo (the RodeoId setter clears them). Later calls do nothing.
            if (!Teams.Any())
            {
                Teams.AddRange(await TeamService.GetTeamsAsync(RodeoId, true));
                // The leading null gives the list an empty choice. Picking it leaves SelectedTeam
                // null, so Save clears Model.TeamId and skips the team update.
                Teams.Insert(0, null);
                // Run again now that the list is filled, because the call from the Model setter
                // may have found an empty list.
                SetSelectedTeam();
            }
        }
    }
}
