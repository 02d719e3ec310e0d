/*
 * Shows one node of a competition flow tree as a grid of competitor rows, and lets a user drag a
 * row onto another node's grid to move an entry between competition events. Load copies the node's
 * identifying state from a FlowTreeHierarchyModel. For non-single nodes it builds child view
 * models through the factory, and then LoadCompetitors turns event entries, standings, rides and
 * team members into rows. SelectedEvents, BracketIds, GoNumbers and CompetitionEventIds are set
 * only in Load and are read by the standings query, so Load must run before LoadCompetitors or a
 * drop. A drop either updates the entry or adds a new one, reorders the affected competition
 * events, rebuilds this node's rows and publishes EventEntryDragDropEvent with the source and
 * target ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// One instance backs one flow node; nested nodes are further instances held in Children, and
    /// the GongSolutions drag-drop handler calls the IDropTarget members.
    /// </summary>
    public class CompetitionFlowViewModel : ViewModelBase, IDropTarget
    {
        private bool _allowDrop;

        /// <summary>
        /// Creates the view model for each child node; at construction it falls back to resolving
        /// from Caliburn's IoC container when no factory is passed.
        /// </summary>
        private readonly Func<CompetitionFlowViewModel> _competitionFlowViewModelFactory;
        /// <summary>
        /// Created in the constructor, so Children is an empty collection rather than null for
        /// single nodes or before Load.
        /// </summary>
        private ObservableCollection<CompetitionFlowViewModel> _children;
        private List<CompetitionFlowCompetitorModel> _competitors;
        private bool _isBackToBack;

        /// <summary>
        /// Rebuilt on every read of FilteredCompetitors, so it never keeps a filter result between
        /// reads.
        /// </summary>
        private ObservableCollection<CompetitionFlowCompetitorModel> _filteredCompetitors;
        private string _searchText;
        private bool _showAvgCols;

        public CompetitionFlowViewModel(IEventEntryService eventEntryService,
            ICompetitionEventService competitionEventService, ITeamService teamService,
            IRideResultService rideResultService, IStandingsService standingsService, Func<CompetitionFlowViewModel> competitionFlowViewModelFactory = null
            )
        {
            EventEntryService = eventEntryService;
            CompetitionEventService = competitionEventService;
            TeamService = teamService;
            RideResultService = rideResultService;
            StandingsService = standingsService;
            _competitionFlowViewModelFactory = competitionFlowViewModelFactory ?? (() => IoC.Get<CompetitionFlowViewModel>());
            _children = new ObservableCollection<CompetitionFlowViewModel>();
        }

        private IEventEntryService EventEntryService { get; }
        private ICompetitionEventService CompetitionEventService { get; }
        private ITeamService TeamService { get; }
        private IRideResultService RideResultService { get; }

        private IStandingsService StandingsService { get; }
        private List<EventIds> SelectedEvents { get; set; }
        private List<int> BracketIds { get; set; }
        public bool HasBracket { get; private set; }
        private EventSelectionModel SelectedEvent { get; set; }
        /// <summary>
        /// Public because GetChildren appends a merged child's ids to another child's list,
        /// widening the events that node loads.
        /// </summary>
        public List<int> CompetitionEventIds { get; private set; }
        private List<int> GoNumbers { get; set; }
        public string CompetitionName { get; private set; }
        public string BracketName { get; private set; }
        /// <summary>
        /// Copied from the first root item; GetChildren sorts sibling nodes by it.
        /// </summary>
        private decimal Sequence { get; set; }

        public string SearchText
        {
            get => _searchText;
            // Raising FilteredCompetitors makes the bound grid read the getter again, which
            // refilters with the new text.
            set
            {
                _searchText = value;
                NotifyOfPropertyChange(() => FilteredCompetitors);
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        private bool IsSingle { get; set; }

        private bool IsBackToBack
        {
            get => _isBackToBack;
            set
            {
                _isBackToBack = value;
                NotifyOfPropertyChange(() => IsBackToBack);
            }
        }

        public bool ShowAvgCols
        {
            get => _showAvgCols;
            private set
            {
                _showAvgCols = value;
                NotifyOfPropertyChange(() => ShowAvgCols);
            }
        }

        public bool AllowDrop
        {
            get => _allowDrop;
            set
            {
                _allowDrop = value;
                NotifyOfPropertyChange(() => AllowDrop);
            }
        }

        public List<CompetitionFlowCompetitorModel> Competitors
        {
            get => _competitors;
            // FilteredCompetitors is derived from this list, so both are announced when the list
            // is replaced.
            private set
            {
                _competitors = value;
                NotifyOfPropertyChange(() => FilteredCompetitors);
                NotifyOfPropertyChange(() => Competitors);
            }
        }

        public ObservableCollection<CompetitionFlowCompetitorModel> FilteredCompetitors
        {
            // A non-empty search keeps rows whose Name contains the text, ignoring case, and drops
            // rows with a null Name; for example "smi" matches "Smith, John". An empty or null
            // search returns every row, including the blank placeholder row.
            get
            {
                if (!string.IsNullOrEmpty(SearchText))
                    _filteredCompetitors = new ObservableCollection<CompetitionFlowCompetitorModel>(
                        _competitors.Where(c => c.Name != null && c.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)));
                else
                    _filteredCompetitors = new ObservableCollection<CompetitionFlowCompetitorModel>(_competitors);
                return _filteredCompetitors;
            }
        }

        public ObservableCollection<CompetitionFlowViewModel> Children
        {
            get => _children;
            private set
            {
                _children = value;
                NotifyOfPropertyChange(() => Children);
            }
        }

        /// <summary>
        /// Shows the highlight adorner and a Copy effect only when a competitor row is dragged over
        /// another competitor row; in every other case the handler sets nothing.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is CompetitionFlowCompetitorModel && dropInfo.TargetItem is CompetitionFlowCompetitorModel)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var data = dropInfo.Data as CompetitionFlowCompetitorModel;
            var target = dropInfo.TargetItem as CompetitionFlowCompetitorModel;

            // Both the dragged item and the row under the pointer must be competitor rows, and the
            // dragged row must carry entries.
            if (data == null || target == null) return;

            if (data.EventEntries == null) return;

            // A row dropped onto a row whose first entry is in the same competition event is
            // ignored, so moving rows within a node's own grid changes nothing.
            if (data.EventEntries.Any() && target.EventEntries != null && target.EventEntries.Any() &&
                data.EventEntries.First().CompetitionEventId == target.EventEntries.First().CompetitionEventId) return;

            // Taken from the dragged row's first entry before the move begins.
            int? sourceCompetitionEventId = data.EventEntries.First().CompetitionEventId;

            // The target grid's Tag must hold the target node's competition event ids; if it is
            // missing or empty, the drop does nothing.
            var tagCollection = ((DataGrid) dropInfo.VisualTarget).Tag as List<int>;

            if(!(dropInfo.Data is CompetitionFlowCompetitorModel) || tagCollection == null || !tagCollection.Any()) return;
            var targetCompetitionEventId = tagCollection.First();

            // The continuation runs once Drop has completed, and it publishes on the UI thread so
            // subscribers can refresh both the source and the target events.
            Drop(dropInfo.Data, dropInfo.InsertIndex, tagCollection).ContinueWith(callback =>
            {
                List<int?> competitionEventIds = new List<int?>
                {
                    sourceCompetitionEventId, targetCompetitionEventId
                };

                EventAggregator.PublishOnUIThread(new EventEntryDragDropEvent(competitionEventIds));
            });
        }

        /// <summary>
        /// Root must be non-empty whenever it is not null, because its first item supplies the
        /// names, flow number, sequence and go type; selectedEvent must not be null.
        /// </summary>
        public async Task Load(FlowTreeHierarchyModel i, bool isBackToBack, EventSelectionModel selectedEvent,
            bool showAvgCols)
        {
            if (i.Root == null) return;
            CompetitionEventIds = i.CompetitionEventIds;
            BracketName = i.Root.First().BracketName;
            // HasBracket needs a bracket number above zero, but BracketIds keeps every non-null
            // number, including zero.
            HasBracket = i.Root.Any(r => r.BracketNumber != null && r.BracketNumber > 0);
            BracketIds = i.Root.Where(r => r.BracketNumber != null).Select(r => (int) r.BracketNumber).ToList();
            SelectedEvents = selectedEvent.Events.Select(e => e.EventId).ToList();
            SelectedEvent = selectedEvent;

            GoNumbers = i.Root.Select(r => r.GoNumber).Distinct().ToList();
            // A flow number of zero marks a single node that loads no children.
            IsSingle = i.Root.First().FlowNumber == 0;
            Sequence = i.Root.First().Sequence;
            IsBackToBack = isBackToBack;
            ShowAvgCols = showAvgCols;
            // More than one distinct go number in the root makes GetCompetitionName return the
            // grouped "Long Gos" title.
            var groupLongGos = GoNumbers.Count > 1;

            CompetitionName = GetCompetitionName(i, groupLongGos);

            if (!IsSingle)
            {
                // Children come from GoesTo when it has items and otherwise from ComesFrom. They
                // receive this node's SelectedEvent and ShowAvgCols, which is why those are set
                // above before this call.
                var children = await GetChildren(i.GoesTo != null && i.GoesTo.Any() ? i.GoesTo : i.ComesFrom, isBackToBack);
                Children = children;
            }

            await LoadCompetitors();
            AllowDrop = true;

            // Runs after the children and competitors are loaded and changes only this node's
            // label, so children merged by bracket name still compared unsuffixed names.
            if (HasBracket && i.Root.First().SourceGoType != GoType.LongGo)
                BracketName = BracketName + " (" + i.Root.First().SourceGoType.GetDescription() + ")";
        }

        /// <summary>
        /// A long go shows the plain name, or "Long Gos" when several go numbers are grouped; any
        /// other go type adds its description in parentheses, as in Name (description).
        /// </summary>
        private static string GetCompetitionName(FlowTreeHierarchyModel i, bool groupLongGos)
        {
            if (i.Root.First().SourceGoType == GoType.LongGo)
            {
                if (groupLongGos)
                    return "Long Gos";

                return i.Root.First().CompetitionName;
            }
            
            return i.Root.First().CompetitionName + " (" + i.Root.First().SourceGoType.GetDescription() + ")";
        }

        public async Task LoadCompetitors()
        {
            // Uses the CompetitionEventIds set by Load, or as widened by a merge in the parent's
            // GetChildren.
            var competitionEvents = await EventEntryService.GetByCompetitionEvent(CompetitionEventIds, null, true, true);
            Competitors = await CreateCompetitorView(competitionEvents);
        }

        private async Task<List<CompetitionFlowCompetitorModel>> CreateCompetitorView(List<EventEntry> eventEntries)
        {
            // With no active rodeo the result is an empty list, without even the blank placeholder
            // row added further down.
            if (ActiveRodeoID == null) return new List<CompetitionFlowCompetitorModel>();

            var viewModels = new List<CompetitionFlowCompetitorModel>();

            var standings = await StandingsService.GetRodeoEventStandings(RodeoId, SelectedEvents, BracketIds, GoNumbers,
                    CompetitionEventIds, false, false);

            // When any standing carries an average place, individual rows are placed by average
            // instead of by go place.
            var isAvg = standings.Any(t => t.AveragePlace != null);

            // Entries are grouped per member, and each group is ordered by competition event id,
            // so First() below is the member's lowest competition event.
            var entries = eventEntries.GroupBy(e => e.MemberId, c => c);
            var rideResults = await RideResultService.GetRidesForRodeo(ActiveRodeoID.Value);
            var teamMembers = await TeamService.GetTeamMembersForRodeo(ActiveRodeoID.Value, TeamTypeIds.Event);

            foreach (var eventEntry in entries.Select(e => e.ToList().OrderBy(t => t.CompetitionEventId).ToList()))
            {
                // The row's standing is the first standing that lists any member of the group
                // among its contestant events.
                var standing = standings.FirstOrDefault(r => eventEntry.Any(e => r.ContestantEvents.Any(c => c.MemberId == e.MemberId)));

                var competitionEvents = eventEntries.Select(e => e.CompetitionEventId);
                var memberIds = eventEntry.Select(e => e.MemberId ?? 0).ToList();
                var eventIds = eventEntry.Select(e => e.CompetitionEvent.EventId).ToList();
                // Keeps only competed rides of these members in their events, limited to
                // competition events that appear anywhere in the loaded entries, not only this
                // member's.
                var rides = rideResults.Where(r => memberIds.Contains(r.MemberId) && eventIds.Contains(r.EventId) && r.RideCodeId == RideCodeIds.Competed && competitionEvents.Contains(r.CompetitionEventId)).ToList();
                var teamId = standing?.Team?.TeamId;

                // Members of one team share a single row; a later member of an already built team
                // only adds entries, so that row's score, payoff and place come from the first
                // member processed.
                if (teamId != null && teamId != 0)
                {
                    // The row name joins the team members' inverted names with "/".
                    var team = TeamService.GetTeamMembersForTeam(teamMembers, teamId).Select(t=> t.Member.GetInvertedName()).ToList();

                    var teamModel = viewModels.FirstOrDefault(v => v.TeamId == teamId);
                    if (teamModel != null)
                    {
                        teamModel.EventEntries.AddRange(eventEntry);
                        continue;
                    }
                    
                    // A team row's payoff sums PayoffMoney alone, while an individual row also
                    // adds GroundMoney.
                    var model = new CompetitionFlowCompetitorModel
                    {
                        Name = string.Join("/", team),
                        TeamId = teamId.Value,
                        Position = eventEntry.First().CompetitionPosition,
                        Payoff = rides.Sum(r => r.PayoffMoney),
                        TotalPayoff = standing?.TotalPayoff,
                        Place = standing?.Place,
                        Score =  eventEntry.First().CompetitionEvent.Event.EventType == EventType.Timed ? 
                            rides.Min(r => {
                                // For timed events the best ride is the lowest time, and a zero
                                // time counts as 99 so it loses to any real time; for example,
                                // times of 0 and 14.2 give a score of 14.2.
                                var noTime = 99;
                                return r.TotalTime == 0 ? noTime : r.TotalTime;
                                }) 
                            : rides.Max(r=> r.TotalScore),
                        EventEntries = new List<EventEntry>(eventEntry),
                        HasRideResult = standing?.GoScoreOrTime != null,
                        IsBackToBack = IsBackToBack
                    };
                    viewModels.Add(model);
                }
                else
                {
                    var model = new CompetitionFlowCompetitorModel
                    {
                        Name = eventEntry.First().Member?.GetInvertedName()
                    };
                    
                    // An individual with no matching rides gets a payoff of 0 and a null score.
                    model.Payoff = rides.Any() ? 
                        rides.Sum(r => r.PayoffMoney + r.GroundMoney)
                        : 0;
                    
                    model.TotalPayoff = standing?.TotalPayoff;
                    model.Position = eventEntry.First().CompetitionPosition;
                    // With averages present, a missing average place becomes 999 so the row sorts
                    // last; without averages the go place is used and may be null.
                    model.Place = isAvg ? standing?.AveragePlace ?? 999 : standing?.Place;
                    model.Score = rides.Any()
                        ? eventEntry.First().CompetitionEvent.Event.EventType == EventType.Timed
                            ? rides.Min(r => {
                                var noTime = 99;
                                return r.TotalTime == 0 ? noTime : r.TotalTime;
                            })
                            : rides.Max(r => r.TotalScore)
                        : (decimal?) null;
                    model.AvgScore = CalculateAverageScore(standing);
                    // 999 again stands in for a contestant with no average place.
                    model.AvgPlace = standing?.AveragePlace != null ? standing.AveragePlace.Value : 999;
                    model.EventEntries = new List<EventEntry>(eventEntry);
                    model.HasRideResult = standing?.GoScoreOrTime != null;
                    model.IsBackToBack = IsBackToBack;
                    viewModels.Add(model);
                }                
            }

            // Drops need a competitor row as the target, so this blank row lets an empty node
            // still receive a dragged competitor.
            if (viewModels.Count == 0)
                viewModels.Add(new CompetitionFlowCompetitorModel());

            // Bracket nodes are ordered by place, with a missing place sorted as 999; other nodes
            // are ordered by competition position.
            return HasBracket
                ? viewModels.OrderBy(o => o.Place ?? 999).ToList()
                : viewModels.OrderBy(o => o.Position).ToList();
        }

        /// <summary>
        /// Returns text only when the standing exists, has no turnout with a non-zero code, has no
        /// reride and has a positive count of average scores; otherwise it returns empty. For
        /// example, a total of 152.5 over 2 scores gives "152.50/2".
        /// </summary>
        private string CalculateAverageScore(StandingModel standing)
        {
            if (standing == null) return string.Empty;
            var noOfTurnouts = standing.Turnouts?.Count(x => x.Value != null && x.Value.TurnoutCodeId != 0) ?? 0;
            var reride = standing.Rerides?.Any(x => x.Value) ?? false;

            var precision = 2;
            // With a precision of 2 this builds the format "0.00".
            var format = "0." + "".PadRight(precision, '0');
            return noOfTurnouts > 0 || reride ? string.Empty : 
                standing.AverageTotal == null || standing.NumberAverageScores == null || standing.NumberAverageScores <= 0 ? string.Empty :
                $"{standing.AverageTotal.Value.ToString(format)}/{standing.NumberAverageScores.Value}";
        }

        /// <summary>
        /// Each child is loaded in full, including its own subtree, before the merge check. A child
        /// whose bracket name matches an existing child, and whose competition name matches it or
        /// the existing name is null, is folded into that child instead of being added.
        /// </summary>
        private async Task<ObservableCollection<CompetitionFlowViewModel>> GetChildren(
            List<FlowTreeHierarchyModel> items, bool isBackToBack)
        {
            var children = new ObservableCollection<CompetitionFlowViewModel>();

            if (items == null) return children;

            foreach (var b in items)
            {
                var vm = _competitionFlowViewModelFactory();
                await vm.Load(b, isBackToBack, SelectedEvent, ShowAvgCols);

                var competitionFlowViewModel =
                    children.FirstOrDefault(c =>
                        (c.CompetitionName == null || c.CompetitionName.Equals(vm.CompetitionName)) &&
                        string.Equals(c.BracketName, vm.BracketName));
                if (competitionFlowViewModel != null)
                {
                    // The merged ids widen the kept child's event list, and only competitors whose
                    // Name is not already present are appended, so two people sharing a name
                    // appear only once.
                    competitionFlowViewModel.CompetitionEventIds.AddRange(vm.CompetitionEventIds);

                    foreach (var competitor in vm.Competitors)
                        if (!competitionFlowViewModel.Competitors.Any(c => c.Name == competitor.Name))
                        {
                            competitionFlowViewModel.Competitors.Add(competitor);
                        }

                    continue;
                }

                children.Add(vm);
            }

            // Siblings are returned sorted by Sequence, whatever order the hierarchy listed them
            // in.
            return new ObservableCollection<CompetitionFlowViewModel>(children.OrderBy(c => c.Sequence));
        }

        private async Task Drop(object data, int index = -1, object tag = null)
        {
            if (data != null)
                if (data is CompetitionFlowCompetitorModel dataDto && tag != null)
                {
                    var competitionEventIds = tag as List<int>;
                    if (competitionEventIds == null) return;

                    var reorderCompetitionEventIds = new List<int?>();
                    var entries = dataDto.EventEntries;

                    // Each dragged entry is tried against each competition event id of the target
                    // node.
                    foreach (var entry in entries)
                    {
                        var newEntry = entry;

                        foreach (var i in competitionEventIds)
                        {
                            var newCompetitionEventId = i;
                            // When the target node spans several competition events, each id is
                            // swapped for the competition event with the same event as the entry;
                            // ids with no match are skipped, so an entry lands only in an event of
                            // its own kind.
                            if (competitionEventIds.Count > 1)
                            {
                                var competitionEvents =
                                    await CompetitionEventService.GetList(new List<int>
                                        { newCompetitionEventId }, true, true);
                                if (competitionEvents == null || !competitionEvents.Any()) continue;

                                var competitionEvent = competitionEvents.FirstOrDefault(c =>
                                    c.EventId == entry.CompetitionEvent?.EventId);
                                if (competitionEvent == null)
                                    continue;
                                
                                newCompetitionEventId = competitionEvent.CompetitionEventId;
                            }

                            // A contestant who already holds an entry in the target competition
                            // event is left unchanged.
                            if (!(await EventEntryService.GetEventsForContestant(entry.RodeoId,
                                    entry.MemberId ?? 0)).Any(e => e.CompetitionEventId == newCompetitionEventId))
                            {
                                // An insert index past the end is clamped to the last row; with 5
                                // rows and an index of 7, the index becomes 4 and the position
                                // becomes 5.
                                if (Competitors.Count <= index)
                                    index = Competitors.Count - 1;

                                var oldCompetitionEventId = entry.CompetitionEventId;

                                newEntry.CompetitionEventId = newCompetitionEventId;
                                newEntry.CompetitionPosition = index + 1;
                                // Clears the navigation objects so that only the id fields
                                // describe the entry's new event.
                                newEntry.CompetitionEvent = entry.OriginalCompetitionEvent = null;
                                var oldCompetitionEvent =
                                    await CompetitionEventService.GetCompetitionEvent(oldCompetitionEventId ?? 0);
                                var competitionEvent =
                                    await CompetitionEventService.GetCompetitionEvent(newCompetitionEventId);

                                // If the go number changes, or either event cannot be loaded, the
                                // entry is added as a new entry with id 0, placed after the named
                                // rows; within the same go it is updated in place, and both the
                                // old and the new events are reordered.
                                if (!(oldCompetitionEvent != null && competitionEvent != null &&
                                    oldCompetitionEvent.GoNumber == competitionEvent.GoNumber))
                                {
                                    newEntry.EventEntryId = 0;
                                    newEntry.OriginalCompetitionPosition = Competitors.Count(x => x.Name != null) + 1;
                                    newEntry.OriginalGoPosition = Competitors.Count(x => x.Name != null) + 1;
                                    newEntry.OriginalCompetitionEventId = newCompetitionEventId;
                                    // Passed to AddEventEntry as true only for an entry with a
                                    // turnout code whose turnout data adjusts payoff.
                                    var updateRotationOrder = newEntry.TurnoutCodeId != null && newEntry.TurnoutData.AdjustsPayoff;
                                    await EventEntryService.AddEventEntry(newEntry, newEntry.RodeoId, true,
                                        updateRotationOrder);
                                    reorderCompetitionEventIds.Add(newEntry.CompetitionEventId);
                                }
                                else
                                {
                                    newEntry.OriginalCompetitionEventId = oldCompetitionEventId;

                                    await EventEntryService.UpdateEventEntry(newEntry, newEntry.RodeoId, false, true);
                                    reorderCompetitionEventIds.Add(newEntry.CompetitionEventId);
                                    reorderCompetitionEventIds.Add(oldCompetitionEventId);
                                }
                            }
                        }
                    }

                    // Reordering runs only while a rodeo is active; an id that is null is sent as
                    // 0.
                    foreach (var v in reorderCompetitionEventIds)
                        if (ActiveRodeoID != null)
                            await EventEntryService.ReorderEntries(ActiveRodeoID.Value, v ?? 0, true);

                    // Reloads this node's own events and replaces Competitors, which also
                    // refreshes the filtered rows.
                    var events = await EventEntryService.GetByCompetitionEvent(CompetitionEventIds, true);
                    Competitors = await CreateCompetitorView(events);
                }
        }
    }
}
