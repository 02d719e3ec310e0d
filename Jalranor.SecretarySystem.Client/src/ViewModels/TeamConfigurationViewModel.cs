/*
 * Lets the user manage the teams of one team type for the active rodeo and the members on each
 * team. The chosen team type decides what loads: CrossFire loads the competitions of the event
 * picked in the embedded event selector, and any other type loads the teams of that type. Picking
 * a team or a competition then fills the member rows. A row is either a single member or a whole
 * team, named from its first two members in sequence order. Several loads are started from
 * property setters without being awaited. Changes in the event selector reach this screen through
 * the event aggregator and reload the matching list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Properties;
using Jalranor.SecretarySystem.Client.Services;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Receives EventCompetitionChangedEvent through the event aggregator and handles it as a Task,
    /// so the reloads in Handle can be awaited.
    /// </summary>
    public class TeamConfigurationViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        #region Fields

        private List<Team> _teams;
        private Team _selectedTeam;

        /// <summary>
        /// Holds display rows rather than TeamMember entities, and one row may stand for a single
        /// member or for all members of a team.
        /// </summary>
        private List<TeamMemberDisplayModel> _teamMembers;
        private TeamMemberDisplayModel _selectedTeamMember;

        private TeamTypeIds _selectedTeamType;

        private bool _showTeamEditBox;
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        private List<Competition> _competitions;
        private Competition _selectedCompetition;
        private List<string> _teamHistories;
        private string _errorText;

        #endregion

        #region Constructor

        public TeamConfigurationViewModel(
            ITeamService teamService
            , IWindowManager windowManager
            , IReplacementService replacementService)
        {
            Title = "Team Configuration";

            TeamService = teamService;
            ReplacementService = replacementService;
            WindowManager = windowManager;

            // Without this subscription, Handle would never run and changing the event in the
            // selector would leave stale lists.
            this.EventAggregator.Subscribe(this);

            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            // The selector is shown without its go and competition pickers, because this screen
            // lists competitions itself through Competitions.
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.HideCompetitions = true;

            // EventCompetitionSelection must already be set here, because the setter's CrossFire
            // branch reads it. While no rodeo event is selected, that competition load returns at
            // once.
            SelectedTeamType = TeamTypeIds.CrossFire;
        }

        #endregion

        #region Properties

        public ITeamService TeamService { get; }
        public IWindowManager WindowManager { get; }
        public IReplacementService ReplacementService { get; set; }

        public TeamTypeIds SelectedTeamType
        {
            get
            {
                return _selectedTeamType;
            }
            set
            {
                _selectedTeamType = value;

                // The member rows are cleared before reloading, so rows of the previous type never
                // stay on screen. The load below is started but not awaited, so Teams or
                // Competitions change after the setter returns.
                TeamMembers = new List<TeamMemberDisplayModel>();
                if (_selectedTeamType != TeamTypeIds.CrossFire)
                {
                    LoadTeams();
                }
                else
                {
                    LoadPerformances();
                }  
                
                NotifyOfPropertyChange("SelectedTeamType");
            }
        }

        public bool ShowTeamEditBox
        {
            get { return _showTeamEditBox; }
            set
            {
                _showTeamEditBox = value;
                NotifyOfPropertyChange("ShowTeamEditBox");
            }
        }

        public Team SelectedTeam
        {
            get
            {
                return _selectedTeam;
            }
            set
            {
                _selectedTeam = value;
                // The member load is started without awaiting. For CrossFire it reads the selected
                // rodeo event's ids, so an event has to be selected by then.
                LoadTeamMembers();
                NotifyOfPropertyChange("SelectedTeam");
            }
        }

        public List<Team> Teams
        {
            get { return _teams; }
            set
            {
                _teams = value;
                NotifyOfPropertyChange("Teams");
            }
        }

        public TeamMemberDisplayModel SelectedTeamMember
        {
            get
            {
                return _selectedTeamMember;
            }
            set
            {
                _selectedTeamMember = value;
                // Replaces TeamHistories asynchronously with the history of every member id on the
                // newly picked row.
                GetTeamHistory();
                NotifyOfPropertyChange("SelectedTeamMember");
            }
        }

        public List<TeamMemberDisplayModel> TeamMembers
        {
            get { return _teamMembers; }
            set
            {
                _teamMembers = value;
                NotifyOfPropertyChange("TeamMembers");
            }
        }

        public List<string> TeamHistories
        {
            get { return _teamHistories; }
            set
            {
                _teamHistories = value;
                NotifyOfPropertyChange("TeamHistories");
            }
        }

       
        public List<Competition> Competitions
        {
            get { return _competitions; }
            set
            {
                _competitions = value;
                NotifyOfPropertyChange("Competitions");
            }
        }

        public Competition SelectedCompetition
        {
            get
            {
                return _selectedCompetition;
            }
            set
            {
                _selectedCompetition = value;
                // Competition rows are always grouped per team, whatever the number of events.
                LoadTeamMembersForPerformance();
                NotifyOfPropertyChange("SelectedCompetition");
            }
        }

        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get { return _eventCompetitionSelection; }
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange("EventCompetitionSelection");
            }
        }

        #endregion

        #region Methods
        public async Task LoadData()
        {
            // Only fetches the active rodeo when none is held yet, so later calls reuse it.
            if (ActiveRodeo == null)
            {
                await GetActiveRodeo();
            }

            // RodeoId follows the active rodeo, so a rodeo changed since the screen was made is
            // the one used here and by the service calls below; none active reads as 0.
            LoggerService.Instance.Info(LogTaskType.TeamConfig, $"Start Team Configuration", RodeoId);
        }

        /// <summary>
        /// Opens the edit box only for an existing selection and otherwise reports why it stayed
        /// closed.
        /// </summary>
        public void EditTeamName()
        {
            ErrorText = "";

            if (SelectedTeam != null)
            {
                ShowTeamEditBox = true;
            }
            else
            {
                ErrorText = "No team selected to modify.";
            }
        }

        /// <summary>
        /// SelectedTeam is passed as it stands, so both a blank Team from NewTeam and a renamed
        /// existing team go through UpdateTeam. Teams is then reloaded to show the result.
        /// </summary>
        public async Task SaveTeamName()
        {
            ShowTeamEditBox = false;
            await TeamService.UpdateTeam(SelectedTeam, RodeoId, SelectedTeamType);
            await LoadTeams();
            ErrorText = "";
        }

        public void CancelSaveTeamName()
        {
            ErrorText = "";
            ShowTeamEditBox = false;
        }

        /// <summary>
        /// Binds the edit box to a blank Team. Assigning it also runs the member load for that
        /// empty team.
        /// </summary>
        public void NewTeam()
        {
            ShowTeamEditBox = true;
            SelectedTeam = new Team();
        }
        
        public async Task DeleteTeam()
        {
            if (SelectedTeam == null)
            {
                ErrorText = "No team selected to delete.";
                return;
            }

            // TeamMembers holds the rows loaded for SelectedTeam, so the team can only be deleted
            // once that list is empty.
            if (TeamMembers.Any())
            {
                ShowMessage("Team has team members. Please remove the team members first prior to deleting the team.");
                return;
            }

            await TeamService.RemoveTeam(SelectedTeam);

            await LoadTeams();
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                NotifyOfPropertyChange("ErrorText");
            }
        }

        /// <summary>
        /// Shows the contestant picker and assigns the chosen contestant to SelectedTeam. Where
        /// that contestant already belongs to a CrossFire team, every member of that team is
        /// assigned.
        /// </summary>
        public async Task AddTeamMember()
        {
            var vm = IoC.Get<ContestantAddViewModel>();
            var viewModel = IoC.Get<DialogViewModel>();
            viewModel.Content = vm;
            viewModel.Title = vm.Title;
            vm.ShowRodeoContestants = true;
            vm.ContractPersonnelTypeId = null;
            vm.SubTitle = "Add Contestant";

            // For CrossFire, an event must be selected, and the picker is limited to contestants
            // of that event's ids.
            if (SelectedTeamType == TeamTypeIds.CrossFire)
            {
                if (EventCompetitionSelection != null && EventCompetitionSelection.SelectedRodeoEvent != null)
                {
                    vm.FilterEvents = EventCompetitionSelection.SelectedRodeoEvent.Events.Select(e => e.EventId).ToList();
                }
                else
                {
                    ErrorText = "No event selected.";
                    return;
                }
            }

            // This check comes before the dialog, so the user is never asked to pick a contestant
            // who could not be added.
            if (SelectedTeam == null)
            {
                ErrorText = "No team selected.";
                return;
            }

            var response = WindowManager.ShowDialog(viewModel);

            // Nothing is added unless the dialog returns true. Null or false, as for a cancelled
            // dialog, ends the method.
            if (response.HasValue && response.Value == true)
            {
                if (vm.SelectedContestant.MemberId != null)
                {
                    var teamMemberIds = new List<int> { vm.SelectedContestant.MemberId.Value };

                    // This lookup always uses the CrossFire type, whatever the selected type is.
                    // For example, if member 7 has CrossFire rows for members 7 and 12, then both
                    // 7 and 12 are assigned. If there are no rows, only 7 is assigned.
                    var teamMembers = await TeamService.GetTeamMembersForMemberAndType(RodeoId, vm.SelectedContestant.MemberId.Value, TeamTypeIds.CrossFire);

                    if (teamMembers.Any())
                    {
                        teamMemberIds = teamMembers.Select(e => e.MemberId).ToList();
                    }

                    foreach (var memberId in teamMemberIds)
                    {
                        // The duplicate check runs once per id inside the loop. Any ids already
                        // updated before a duplicate is found stay assigned to the team.
                        if (TeamMembers.Any(t => t.MemberIds.Contains(memberId)))
                        {
                            ShowMessage("Contestant is already a member of this team");
                            return;
                        }

                        // SelectedTeam was checked for null before the dialog was shown.
                        await TeamService.UpdateTeamForMember(RodeoId, memberId, SelectedTeam.TeamId, SelectedTeamType);
                    }

                    await LoadTeamMembers();
                }
            }
        }

        /// <summary>
        /// A grouped row carries the TeamMemberId of every member on its team, so each of those
        /// records is removed before the list is reloaded.
        /// </summary>
        public async Task DeleteTeamMember()
        {
            if (SelectedTeamMember == null)
                return;

            foreach (var id in SelectedTeamMember.Ids)
            {
                await TeamService.RemoveTeamMember(id);
            }

            await LoadTeamMembers();
        }

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            if (EventCompetitionSelection != null)
            {
                if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Event)
                {
                    // Rows are cleared first, so members of the old event never remain.
                    // Non-CrossFire with a team selected reloads members. Every other case reloads
                    // competitions.
                    TeamMembers = new List<TeamMemberDisplayModel>();
                    if (SelectedTeamType != TeamTypeIds.CrossFire && SelectedTeam != null)
                    {
                        await LoadTeamMembers();
                    }
                    else
                    {
                        await LoadPerformances();
                    }
                }

                if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Go)
                {
                    // A go change switches the selector to the TR event. First throws when the
                    // collection has no such event.
                    EventCompetitionSelection.SelectedRodeoEvent = EventCompetitionSelection.EventCollection.First(c => c.EventSelection.EventSelectionID == EventSelectionIds.TR);
                    await LoadPerformances();
                }
            }
        }

        private async Task LoadTeams()
        {
            // Filters by SelectedTeamType after fetching, so each type switch fetches the rodeo's
            // teams again.
            var teams = await TeamService.GetTeamsAsync(RodeoId, true);

            Teams = teams.Where(t => t.TeamTypeId == SelectedTeamType).ToList();
        }

        private async Task LoadPerformances()
        {
            if (EventCompetitionSelection.SelectedRodeoEvent == null)
                return;

            var events = EventCompetitionSelection.SelectedRodeoEvent.Events.Select(e => e.EventId).ToList();

            Competitions = await TeamService.GetEventTeamCompetitions(RodeoId, events);
        }

        private async Task LoadTeamMembersForPerformance()
        {
            if (SelectedCompetition == null)
                return;

            var events = EventCompetitionSelection.SelectedRodeoEvent.Events.Select(e => e.EventId).ToList();

            var teamMembers = await TeamService.GetTeamMembersForCompetition(SelectedCompetition.CompetitionId, events);

            CreateEventTeamMemberItem(teamMembers);
        }

        private async Task LoadTeamMembers()
        {
            if (SelectedTeam == null)
            {
                return;
            }

            // Event ids are passed only for CrossFire. Other types pass null to the service.
            var events = SelectedTeamType == TeamTypeIds.CrossFire ? EventCompetitionSelection.SelectedRodeoEvent.Events.Select(e => e.EventId).ToList() : null;

            var teamMembers = await TeamService.GetTeamMembersForTeam(SelectedTeam.TeamId, events);

            // With more than one event, the rows are grouped per team. With one event or none,
            // each TeamMember becomes its own row carrying a single id and a single member id.
            if (events != null && events.Count > 1)
            {
                CreateEventTeamMemberItem(teamMembers);
            }
            else
            {
                TeamMembers = teamMembers.Select(t => new TeamMemberDisplayModel(t.TeamMemberId, t.Member.GetName(), new List<int> { t.MemberId })).ToList();
            }
           
     
        }

        /// <summary>
        /// Builds one row per TeamId. For example, a team 5 holding Bob (sequence 1) and Ann
        /// (sequence 2) becomes the row "Bob/Ann" with Id 5 and both ids. Teams with fewer than two
        /// members produce no row. A third member's ids are kept but the name is not shown.
        /// </summary>
        private void CreateEventTeamMemberItem(List<TeamMember> teamMembers)
        {
            TeamMembers = new List<TeamMemberDisplayModel>();
            foreach (var group in teamMembers.GroupBy(t => t.TeamId, t => t))
            {
                var tmdm = new TeamMemberDisplayModel(group.Select(t => t.TeamMemberId).ToList(), string.Empty, group.Select(t => t.MemberId).ToList());

                var memberNames = group.OrderBy(t => t.SequenceNumber).Select(t => t.Member.GetName()).ToList();

                if (memberNames.Count >= 2)
                {
                    tmdm.Id = group.First().TeamId;
                    tmdm.Name = $"{memberNames[0]}/{memberNames[1]}";
                    TeamMembers.Add(tmdm);
                }
            }
        }

        /// <summary>
        /// Asks the replacement service about each member id on the row. Where a history comes
        /// back, the first two members of its Team1 by sequence are joined as "A/B". Histories with
        /// fewer than two members add nothing.
        /// </summary>
        private async Task GetTeamHistory()
        {

            if (SelectedTeamMember == null)
                return;

            var teamHistories = new List<string>();
            foreach (var memberId in SelectedTeamMember.MemberIds)
            {
                var hist = await ReplacementService.GetReplacementHistory(RodeoId, memberId, true);

                if (hist != null)
                {
                    var teamMembers = hist.Team1.Members.OrderBy(t => t.SequenceNumber).ToList();

                    if (teamMembers.Count >= 2)
                    {
                        teamHistories.Add($"{teamMembers[0].Member.GetName()}/{teamMembers[1].Member.GetName()}");
                    }
                }
            }
            // The list is assigned only once all lookups have finished, so the bound view is not
            // refreshed during the loop.
            TeamHistories = teamHistories;
        }
        #endregion
    }


    /// <summary>
    /// One row in the member grid. Ids holds TeamMember record ids, used for deletion. MemberIds
    /// holds member ids, used for duplicate checks and history.
    /// </summary>
    public class TeamMemberDisplayModel
    {
        public List<int> Ids { get; set; }
        public string Name { get; set; }
        public List<int> MemberIds { get; set; }
        /// <summary>
        /// Set only on grouped rows, where it holds the TeamId. Single-member rows keep 0.
        /// </summary>
        public int Id { get; set; }

        public TeamMemberDisplayModel(List<int> ids, string name, List<int> memberIds)
        {
            Ids = ids;
            Name = name;
            MemberIds = memberIds;
        }

        /// <summary>
        /// Used for single-member rows and wraps the one record id in a list, so deletion can loop
        /// over Ids either way.
        /// </summary>
        public TeamMemberDisplayModel(int id, string name, List<int> memberIds)
        {
            Ids = new List<int> { id };
            Name = name;
            MemberIds = memberIds;
        }
    }
}
