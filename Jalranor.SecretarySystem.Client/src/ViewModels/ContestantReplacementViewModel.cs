/*
 * Drives the dialog for replacing one team roping contestant, header or heeler, with another
 * member for the rest of a rodeo, or for undoing an earlier replacement. Setting MemberId starts
 * SetValues, which loads the member, their team, their roping events, the competitions not yet
 * competed and any replacement history. It then either lists eligible replacement candidates or
 * fills the team fields directly. Choosing a candidate recomputes the proposed new header and
 * heeler from the current team. Save validates through the replacement service, confirms any
 * warnings, and puts the candidate into each unscored roping entry from the chosen go onward; the
 * history loaded by SetValues is reused by SetNewTeam and consumed by Undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class ContestantReplacementViewModel : ViewModelBase, IDialogViewModel
    {
		ContestantViewModel _contestant = null;
		int _memberId = 0;
		ReplacementContestant _selectedContestant = null;
		CompetitionModel _selectedCompetition = null;
		Member _currentHeeler;
		Member _currentHeader;
		Member _newHeeler;
		Member _newHeader;
		bool _canUndo;
		bool _cancCancel;
		bool _doScroll;
		bool _beenReplaced;
		/// <summary>
		/// Replacement record for the member; set by SetValues and GetHistory, fetched by
		/// SetNewTeam in undo mode when still null, and handed unchanged to
		/// ReplacementService.Undo.
		/// </summary>
		ReplacementHistory _replacementHistory;
		List<ContestantEvent> _contestantEvents = null;
	    int _selectedIndex = 0;
        /// <summary>
        /// Backing store for Filter, kept lowercased by the Filter setter and null until first set.
        /// </summary>
        string _filter {get; set;}
		string _cancelButtonText;

	    public ContestantReplacementViewModel(IContestantService contestantService, IContestantEventService contestantEventService,
		    IReplacementService replacementService, ITeamService teamService, ICompetitionService competitionService,
		    ICompetitionEventService competitionEventService)
	    {
			ContestantService = contestantService;
		    ContestantEventService = contestantEventService;
			ReplacementService = replacementService;
			TeamService = teamService;
			CompetitionService = competitionService;
		    CompetitionEventService = competitionEventService;
			Contestants = new BindableCollection<ReplacementContestant>();
			Competitions = new BindableCollection<CompetitionModel>();
			_selectedContestant = null;
			CanUndo = false;
			CanCancel = true;
			CancelButtonText = "Cancel";
		}

		#region Services
		private IContestantService ContestantService { get; }
		private IContestantEventService ContestantEventService { get; }
		private IReplacementService ReplacementService { get; }
		private ICompetitionService CompetitionService { get; }
		private ITeamService TeamService { get; }
		private ICompetitionEventService CompetitionEventService { get; }
		#endregion

		#region Properties

	    /// <summary>
	    /// Falls back to 0 when there is no active rodeo, so service calls receive rodeo id 0
	    /// instead of failing here.
	    /// </summary>
	    private int ActiveRodeoId => (ActiveRodeo?.RodeoId ?? 0);

		public int MemberId
		{
			get { return _memberId; }
			// Setting the id reloads the whole dialog; SetValues is async void, so this setter
			// returns before loading finishes.
			set {
				_memberId = value;
				NotifyOfPropertyChange("MemberId");
				SetValues();
			}
		}

		public bool HasRides { get; set; }

		public List<RideResult> Rides { get; set; }

		public ContestantViewModel Contestant
		{
			get { return _contestant; }
			set {
				_contestant = value;
				NotifyOfPropertyChange("Contestant");
			}
		}

		public BindableCollection<ReplacementContestant> Contestants { get; }

		public BindableCollection<CompetitionModel> Competitions { get; }

		public ReplacementContestant SelectedContestant
		{
			get { return _selectedContestant; }
			set {
				_selectedContestant = value;
				// The task from SetNewTeam is not awaited, so the notifications below fire before
				// the team lookup ends; NewHeader and NewHeeler announce themselves when it does.
				SetNewTeam();
				NotifyOfPropertyChange("SelectedContestant");
				NotifyOfPropertyChange("CanSave");
				NotifyOfPropertyChange("TeamsVisible");
				NotifyOfPropertyChange("CompetitionsVisible");
			}
		}

	    public int SelectedIndex
	    {
	        get { return _selectedIndex; }
	        set {
	            _selectedIndex = value;
	            NotifyOfPropertyChange("SelectedIndex");
	        }
	    }

        public CompetitionModel SelectedCompetition {
			get { return _selectedCompetition; }
			set {
				_selectedCompetition = value;
				// Picking a competition asks the view to scroll to the bottom through the bound
				// ScrollToBottom flag.
				ScrollToBottom = true;
				NotifyOfPropertyChange("SelectedCompetition");
				NotifyOfPropertyChange("CanSave");
			}
		}

		public string Filter
		{
			get {
				if(string.IsNullOrEmpty(_filter)) {
					return string.Empty;
				}
				return _filter;
			}
			set {
				// Compared with the stored lowercase text, so typing "SMI" after "smi" still
				// counts as a change and scrolls again.
				if(_filter != value){
					_filter = value.ToLower();
					ScrollToSelectedItem(_filter);
					NotifyOfPropertyChange("Filter");
				}
			}
		}

		public IViewAware ParentScreen => this;

		public string CurrentItemElementNameToFocus => "";

		public Member CurrentHeader
		{
			get { return _currentHeader; }
			set {_currentHeader = value;
				NotifyOfPropertyChange("CurrentHeader");
			}
		}

		public Member CurrentHeeler
		{
			get { return _currentHeeler; }
			set { _currentHeeler = value;
				NotifyOfPropertyChange("CurrentHeeler");
			}
		}

		public Member NewHeader
		{
			get { return _newHeader; }
			set {
				_newHeader = value;
				NotifyOfPropertyChange("NewHeader");
			}
		}

		public Member NewHeeler
		{
			get { return _newHeeler; }
			set {
				_newHeeler = value;
				NotifyOfPropertyChange("NewHeeler");
			}
		}

		public bool ScrollToBottom
		{
			get { return _doScroll; }
			set {
				_doScroll = value;
				NotifyOfPropertyChange("ScrollToBottom");
			}
		}

		public bool CanSave
		{
			get {
				// Both selections are required; their setters raise CanSave whenever either
				// changes.
				return SelectedContestant != null && SelectedCompetition != null;
			}
		}

		public bool CanUndo
		{
			get { return _canUndo; }
			set {
				_canUndo = value;
				NotifyOfPropertyChange("CanUndo");
				// TeamsVisible and TeamText are derived from CanUndo, so they are re-announced
				// here.
				NotifyOfPropertyChange("TeamsVisible");
				NotifyOfPropertyChange("TeamText");
			}
		}

		public bool BeenReplaced
		{
			get { return _beenReplaced; }
			set
			{
				_beenReplaced = value;
				NotifyOfPropertyChange("BeenReplaced");
			}
		}

		public bool CompetitionsVisible => true;

		/// <summary>
		/// CompetitionsVisible is constant true, so this is always true as well.
		/// </summary>
		public bool TeamsVisible => CanUndo || CompetitionsVisible;

		public string TeamText => CanUndo ? "Undo Details" : "Replacement Details";

		public bool CanClose => true;

		public bool CanCancel
		{
			get { return _cancCancel; }
			set {
				_cancCancel = value;
				NotifyOfPropertyChange("CanCancel");
			}
		}

		public string CancelButtonText
		{
			get { return _cancelButtonText; }
			set {
				_cancelButtonText = value;
				NotifyOfPropertyChange("CancelButtonText");
			}
		}
		#endregion

		public async Task Save()
		{
			try
			{
				LoggerService.Instance.Log(LogLevel.Info, $"Saving Contestant Replacement", ActiveRodeoId);

				if(SelectedContestant == null)
				{
					ShowMessage("Error While Executing a Replacement", "A contestant must be selected as replacement.");
					return;
				}

				// The candidate fills one seat of the proposed team and the other seat is the
				// teammate kept; e.g. if the candidate is NewHeeler, the kept teammate is
				// NewHeader.
				Member otherTeamMember = NewHeeler.MemberId == SelectedContestant.Member.MemberId ? NewHeader : NewHeeler;

				var validateResult = await ReplacementService.GetDataAndValidateReplacementAsync(Contestant.Contestant, SelectedCompetition.CompetitionId,
					SelectedContestant.Member, otherTeamMember, ActiveRodeoId);

				bool ok = true;
				if(!validateResult.Success)
				{
					var msg = $"The replacement cannot be executed for the following reason:\r\n\r\n{validateResult.Message}";
					ShowMessage("Cannot Execute Replacement", msg);
					ok = false;
				}
				else if(validateResult.Warning)
				{
					var cnt = validateResult.WarningMessages.Count;
					// Builds the plural form: one warning reads "issue was found", two or more
					// read "issues were found".
					string cntText = cnt != 1 ? "s" : "";
					string wereWasText = cnt != 1 ? "were" : "was";
					var issues = String.Join("\r\n", validateResult.WarningMessages);
					var msg = $"Are you sure you want to execute this replacement? The following issue" +
					          $"{cntText} {wereWasText} found:\r\n\r\n{issues}";
					// Declining leaves ok false, so nothing is replaced, but CanCancel is still
					// reset below.
					ok = AskYesNoQuestion("Continue With Replacement?", msg);
				}
				if(ok)
				{
					//Now we ned to see if they have scored in all of their rides so far. If not, we need to make sure there is an event_entry record for
					//any of their scores that need to me replaced. Scores need to reflect the person who actully scored that ride, even if the contestnat
					//was later replaced on the last day. The back number used to score ride.
					var event3And4Ids = _contestantEvents.Where(e => e.EventId == EventIds.TRHD || e.EventId == EventIds.TRHL).Select(e => (EventIds)e.EventId).ToList();

						// Only roping entries that have no score yet are touched; rides already
						// scored stay with whoever rode them.
						var unscoredEventEntries = await ReplacementService.GetUnscoredEventEntriesForContestantAsync(
							Contestant.Contestant.MemberId, RodeoId);
						var competitionEvents = unscoredEventEntries
							.Where(x => x.EventId == EventIds.TRHD || x.EventId == EventIds.TRHL)
							.Select(x => x.CompetitionEvent)
							.ToList();
						foreach(var compEvent in competitionEvents)
						{
							// Earlier gos keep the original contestant; e.g. with the chosen
							// competition at go 3 and unscored entries at gos 2, 3 and 4, only gos
							// 3 and 4 are replaced.
							if(compEvent.GoNumber >= SelectedCompetition.GoNumber)
							{
								await ReplacementService.Replace(Contestant.Contestant, compEvent.CompetitionEventId, 
									SelectedContestant.Member, ActiveRodeoId, otherTeamMember.MemberId, compEvent.CompetitionId);
							}
						}

					ShowMessage("Replacement Saved", "Replacement was saved successfully.");
					CancelButtonText = "Done";
						
					LoggerService.Instance.Info($"Replacement was saved successfully in CompetitionEventIds {String.Join(",", competitionEvents.Select(x => x.CompetitionEventId).ToList())}");

					// Returns to the contestant list once saved, as Undo does.
					ChangeView<ContestantListViewModel>();
				}
			}
			catch(ApplicationException ex)
			{
				// Application exceptions have their message shown under a replacement error title;
				// any other exception gets a generic title plus its message.
				LoggerService.Instance.Error(ex);
				ShowMessage("Error While Executing a Replacement", $"The following error occurred.\r\n{ex.Message}");
			}
			catch(Exception ex)
			{
				LoggerService.Instance.Error(ex);
				ShowMessage("Error Saving Replacement", $"There was an unknown error saving the Replacement.\r\n{ex.Message}");
			}

			// Reached after success, rejection, a declined warning and caught errors alike.
			CanCancel = true;
		}

		public async void CancelButton()
		{
			// Closes the popup by publishing an event; this method contains no awaits, so it
			// completes synchronously.
			EventAggregator.Publish(new PopupCloseEvent(true));
		}

		public async Task Undo()
		{
			try
			{
				// Uses the history cached earlier; it is not reloaded here.
				await ReplacementService.Undo(_replacementHistory);
				// Clearing CanUndo also refreshes TeamsVisible and TeamText through its setter.
				CanUndo = false;
				ShowMessage("Replacement Undone", "Replacement was undone successfully.");
				CancelButtonText = "Done";
				ChangeView<ContestantListViewModel>();
			}
			catch(Exception ex)
			{
				LoggerService.Instance.Error(ex);
				ShowMessage("Error Unoding Replacement", "There was an unknown error undoing the Replacement.");
			}

			CanCancel = true;
		}

		private async Task  SetNewTeam()
		{
			// The first TRHD entry of the member's event team is taken as header and the first
			// TRHL entry as heeler.
			var team = await TeamService.GetTeamMembersForMemberAndType(ActiveRodeoId, Contestant.Contestant.MemberId, TeamTypeIds.Event);
			var header = team.Where(t => t.EventId == EventIds.TRHD).FirstOrDefault();
			// In undo mode the current team fields come from GetHistory and are left untouched
			// here.
			if(!CanUndo)
			{
				if(header != null)
					CurrentHeader = header.Member;
				else
					CurrentHeader = null;
			
				var heeler = team.Where(t => t.EventId == EventIds.TRHL).FirstOrDefault();
				if(heeler != null)
					CurrentHeeler = heeler.Member;
				else
					CurrentHeeler = null;
			}

			if(CanUndo)
			{
				// Fetched with the extra true flag only when no history was loaded before.
				if(_replacementHistory == null)
					_replacementHistory = await ReplacementService.GetReplacementHistory(ActiveRodeoId, MemberId, true);
				// Events is a comma-joined string of event names, so this is a substring test for
				// the member roping as heeler; the heeler keeps the role and the Team2 member
				// other than MemberId2 becomes header, otherwise the roles are mirrored.
				if(Contestant.Events.Contains(EventIds.TRHL.ToString()))
				{
					NewHeader = _replacementHistory.Team2.Members.FirstOrDefault(m => m.MemberId != _replacementHistory.MemberId2).Member;
					NewHeeler = Contestant.Contestant;
				}
				else
				{
					NewHeader = Contestant.Contestant;
					NewHeeler = _replacementHistory.Team2.Members.FirstOrDefault(m => m.MemberId != _replacementHistory.MemberId2).Member;
				}
			}
			else
			{
				if(SelectedContestant == null)
				{
					NewHeader = null;
					NewHeeler = null;
				}
				else
				{
					// The candidate takes the replaced member's role: if that member heels, the
					// candidate heels beside the current header; otherwise the candidate heads
					// beside the current heeler.
					if(Contestant.Events.Contains(EventIds.TRHL.ToString()))
					{
						NewHeader = CurrentHeader;
						NewHeeler = SelectedContestant.Member;
					}
					else
					{
						NewHeader = SelectedContestant.Member;
						NewHeeler = CurrentHeeler;
					}
				}
			}
		}

		private async Task LoadContestants()
		{
			Contestants.Clear();
			// Candidates rope the replaced member's own roping event (the one SetValues takes the
			// competitions from): a header is replaced by headers, anyone else by heelers.
			var eventId = _contestantEvents.FirstOrDefault(e => e.EventId == EventIds.TRHD || e.EventId == EventIds.TRHL)?.EventId == EventIds.TRHD ? EventIds.TRHD : EventIds.TRHL;
			// Excludes the member being replaced, builds one ReplacementContestant per member from
			// all their eligible event ids, then sorts by last name and then first name.
			var eligibleTeammateEntries = 
				(await ReplacementService.GetAllEligibleTeammateEntries(ActiveRodeoId, HasRides, eventId, MemberId))
				.Where(x => x.MemberId != MemberId)
				.GroupBy(p => p.Member, p => p.EventId, (key, g) => new ReplacementContestant(key, g))
				.OrderBy(m => m.Member.LastName)
				.ThenBy(m => m.Member.FirstName);


			Contestants.AddRange(eligibleTeammateEntries);
			// When a history exists, GetHistory has already set the team fields, so they are not
			// recomputed.
			if(_replacementHistory == null)
				await SetNewTeam();
		}

		private async void SetValues()
		{
			Competitions.Clear();
			BeenReplaced = false;

			var member = await ContestantService.GetMember(ActiveRodeoId, MemberId);
			var team = TeamService.GetTeamForMember(ActiveRodeoId, MemberId, true);
			// A team of exactly one member has no teammate, which later suppresses the candidate
			// list.
			bool hasTeammate = team.Members.Count() == 1 ? false : true;
			_replacementHistory = await ReplacementService.GetReplacementHistory(ActiveRodeoId, MemberId);
			if(_replacementHistory != null) {
				// Undo is offered only when the recorded replacement belongs to the member's
				// current team; the member is flagged as replaced when they are MemberId1 of that
				// record.
				if(_replacementHistory.TeamId1  == team.TeamId) {
					CanUndo = true;
					if(_replacementHistory.MemberId1 == MemberId) {
						BeenReplaced = true;
					}
				}
			}

			_contestantEvents = await ContestantEventService.GetEventsForContestant(ActiveRodeoId, MemberId);

			var contestantEvents = _contestantEvents.Where(t => t.EventId == EventIds.TRHD || t.EventId == EventIds.TRHL);

			// all competitions the contestant has not competed in, for the nat the contestant will be replacing
			var competitions = await CompetitionService.GetNonCompetedCompetitionsForContestant(ActiveRodeoId, MemberId,
				new List<EventIds>{contestantEvents.FirstOrDefault().EventId.Value});
			// A replaced member gets no competitions, so CanSave stays false.
			if(BeenReplaced) {
				competitions.Clear();
			}

			var contestant = IoC.Get<ContestantViewModel>();

			contestant.Contestant = member;
			contestant.Events = String.Join(", ", _contestantEvents.Select(e => e.EventId.ToString()));
			Contestant = contestant;

			// GetHistory runs after Contestant is set because it reads
			// Contestant.Contestant.MemberId, and it overwrites the team fields when a history
			// exists; CanUndo keeps the team check made above.
			await GetHistory();

			// Candidates are listed only for a member with a teammate who was not replaced;
			// otherwise the list is emptied and only the team fields are set.
			if(hasTeammate && !_beenReplaced) {
				await LoadContestants();
			}
			else {
				Contestants.Clear();
	
				await SetNewTeam();
			}
			
			// Filled last, after every awaited load above has completed.
			Competitions.AddRange(competitions);
		}

		private async Task GetHistory()
        {
			// Team2's members fill the Current fields and Team1's fill the New fields; a role
			// missing from a team leaves its previous value in place.
			_replacementHistory = await ReplacementService.GetReplacementHistory(ActiveRodeoId, Contestant.Contestant.MemberId);
			if(_replacementHistory != null) {
				var header = _replacementHistory.Team2.Members.Where(t => t.EventId == EventIds.TRHD).FirstOrDefault();
				if(header != null)
					CurrentHeader = header.Member;
				
				var heeler = _replacementHistory.Team2.Members.Where(t => t.EventId == EventIds.TRHL).FirstOrDefault();
				if(heeler != null)
					CurrentHeeler = heeler.Member;

				var newHeader = _replacementHistory.Team1.Members.Where(t => t.EventId == EventIds.TRHD).FirstOrDefault();
				if(newHeader != null)
					NewHeader = newHeader.Member;

				var newHeeler = _replacementHistory.Team1.Members.Where(t => t.EventId == EventIds.TRHL).FirstOrDefault();
				if(newHeeler != null)
					NewHeeler = newHeeler.Member;
			}
		}

	    private void ScrollToSelectedItem(string searchStr)
	    {
			// Empty text resets to the first row, and because every name starts with the empty
			// string, the search below also picks index 0 when the list has items.
			if(string.IsNullOrEmpty(searchStr)){
				SelectedIndex = 0;
			}
			// First match in list order, which is last-name order; e.g. "mi" picks Miller before
			// Mitchell. With no match the selection stays where it was.
			var item = Contestants.Where(s => s.Member.LastName.ToLower().StartsWith(searchStr)).FirstOrDefault();
		    if(item != null)
		    {
				SelectedIndex = Contestants.IndexOf(item);
			}
	    }

		public void SearchBtn()
		{
			// Clearing a non-empty filter also resets the selection to the first row through
			// ScrollToSelectedItem.
			Filter = string.Empty;
		}

		public void Cancel()
		{
			// Unlike CancelButton, which closes the popup, this switches back to the contestant
			// list view.
			ChangeView<ContestantListViewModel>();
		}
    }
}
