/*
 * Builds the competition flow tree for the selected rodeo event, showing how gos feed one another
 * as a back-to-back, finals or bracket, or plain hierarchy. Selection messages drive it: an event
 * change rereads the event configuration through EventSelected, a competition or go change reloads
 * through UpdateData, and a drag-drop message reloads competitors only in the nodes it touches.
 * Each load fetches override flow rows, or else default rows expanded by CreateThroughFlows. It
 * may filter them by competition, links them into nodes in CreateTree, merges duplicates and gives
 * the chosen tree shape to one root CompetitionFlowViewModel in Root. The flags IsBackToBack,
 * UseBrackets, HasFinal and ShowPerformances, together with _selectedCompetition, are shared state
 * read throughout a build. LoadData, run by OnActivate, must come before any reload because Root
 * starts null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class RodeoEventFlowViewModel : ViewModelBase,
        IHandleWithTask<EventCompetitionChangedEvent>,
        IHandleWithTask<EventEntryDragDropEvent>
    {
        /// <summary>
        /// Rodeo id read from ActiveRodeoID by LoadData, or 0 when there is none; every service
        /// call in a reload uses it.
        /// </summary>
        private int _activeRodeoId;
        private bool _hasFinal;
        private bool _isBackToBack;
        private bool _showAvgCols;
        private ObservableCollection<CompetitionFlowViewModel> _root;
        private bool _useBrackets;
        private readonly IEventAggregator _injectedEventAggregator;
        /// <summary>
        /// Creates the single root view model added to Root on each tree build; it falls back to
        /// the IoC container when no factory is injected.
        /// </summary>
        private readonly Func<CompetitionFlowViewModel> _competitionFlowViewModelFactory;
        /// <summary>
        /// The go that the tree is built for and filtered by. When a final exists and performances
        /// are hidden, it is the Final go of the competition list rather than SelectedCompetition.
        /// </summary>
        private CompetitionEvent _selectedCompetition;
        private bool _showPerformances;
        private bool _showSpinner;

        /// <summary>
        /// Optional dependencies fall back to the IoC container or the base aggregator, so only the
        /// four services are required.
        /// </summary>
        public RodeoEventFlowViewModel(ICompetitionService competitionService,
            IEventConfigurationService eventConfigurationService,
            IEventEntryService eventEntryService,
            ICompetitionEventService competitionEventService,
            EventCompetitionSelectionViewModel eventCompetitionSelection = null,
            IEventAggregator eventAggregator = null,
            Func<CompetitionFlowViewModel> competitionFlowViewModelFactory = null)
        {
            CompetitionService = competitionService;
            EventEntryService = eventEntryService;
            CompetitionEventService = competitionEventService;
            EventConfigurationService = eventConfigurationService;
            EventCompetitionSelection = eventCompetitionSelection ?? IoC.Get<EventCompetitionSelectionViewModel>();
            _injectedEventAggregator = eventAggregator;
            _competitionFlowViewModelFactory = competitionFlowViewModelFactory ?? (() => IoC.Get<CompetitionFlowViewModel>());

            // The competition, go and section pickers start hidden; EventSelected and the
            // ShowPerformances setter show the first two again when they apply.
            EventCompetitionSelection.HideCompetitions = true;
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.HideSection = true;
            EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// An injected aggregator wins over the base one, so subscribe, unsubscribe and publish all
        /// go to the same instance.
        /// </summary>
        protected IEventAggregator EventAggregator => _injectedEventAggregator ?? base.EventAggregator;

        private ICompetitionService CompetitionService { get; }
        private ICompetitionEventService CompetitionEventService { get; }
        private IEventEntryService EventEntryService { get; }
        private IEventConfigurationService EventConfigurationService { get; }

        public EventCompetitionSelectionViewModel EventCompetitionSelection { get; }
        public EventSelectionModel SelectedEvent => EventCompetitionSelection.SelectedRodeoEvent;
        public CompetitionEvent SelectedCompetition => EventCompetitionSelection.SelectedCompetition;
        /// <summary>
        /// Replaced on each tree build and passed to the root view model's Load.
        /// </summary>
        public FlowTreeHierarchyModel BracketTreeView { get; set; }

        public ObservableCollection<CompetitionFlowViewModel> Root
        {
            get => _root;
            set
            {
                _root = value;
                NotifyOfPropertyChange("Root");
            }
        }

        /// <summary>
        /// Switching performances off with a final present points the tree at the Final go; any
        /// other switch uses the current picker selection. It also toggles the competition and go
        /// pickers and starts a reload.
        /// </summary>
        public bool ShowPerformances
        {
            get => _showPerformances;
            set
            {
                _showPerformances = value;
                if (!_showPerformances && HasFinal)
                {
                    _selectedCompetition =
                        EventCompetitionSelection.CompetitionCollection.FirstOrDefault(c => c.GoType == GoType.Final);
                }
                else
                {
                    _selectedCompetition = SelectedCompetition;
                }
                EventCompetitionSelection.HideCompetitions = !_showPerformances;
                EventCompetitionSelection.HideGos = !_showPerformances;
                // RefreshData is async void and is not awaited, so the property change is raised
                // before the reload finishes.
                RefreshData();
                NotifyOfPropertyChange("ShowPerformances");
            }
        }

        public bool ShowSpinner
        {
            get => _showSpinner;
            set
            {
                _showSpinner = value;
                NotifyOfPropertyChange("ShowSpinner");
            }
        }

        public Type DataType => typeof(TreeViewItemViewModel);

        /// <summary>
        /// Setting this also writes _showPerformances directly, without running the
        /// ShowPerformances setter, so no reload or picker change happens here. EventSelected sets
        /// the pickers itself afterwards.
        /// </summary>
        private bool IsBackToBack
        {
            get => _isBackToBack;
            set
            {
                _isBackToBack = value;
                _showPerformances = _isBackToBack;
                NotifyOfPropertyChange("IsBackToBack");
                NotifyOfPropertyChange(() => Direction);
            }
        }

        private bool ShowAvgCols
        {
            get => _showAvgCols;
            set
            {
                _showAvgCols = value;
                NotifyOfPropertyChange("ShowAvgCols");
            }
        }

        public bool UseBrackets
        {
            get => _useBrackets;
            set
            {
                _useBrackets = value;
                NotifyOfPropertyChange("UseBrackets");
                NotifyOfPropertyChange(() => Direction);
            }
        }

        private bool HasFinal
        {
            get => _hasFinal;
            set
            {
                _hasFinal = value;
                NotifyOfPropertyChange("HasFinal");
                NotifyOfPropertyChange(() => Direction);
            }
        }

        /// <summary>
        /// Left to right for back-to-back events or for plain flows with neither brackets nor a
        /// final, otherwise right to left. Example: UseBrackets true, HasFinal false and
        /// IsBackToBack false gives RightToLeft; making IsBackToBack true turns it to LeftToRight.
        /// </summary>
        public FlowDirection Direction => (!UseBrackets && !HasFinal) || IsBackToBack ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            if (EventCompetitionSelection is null)
            {
                return;
            }
            // An event change, or None, rereads the configuration and rebuilds everything. A
            // competition or go change only reselects the go and reloads the rows. Any other
            // selection type does nothing.
            switch (message.Payload.ChangedSelection)
            {
                case EventCompetitionSelectionType.None:
                case EventCompetitionSelectionType.Event:
                    await EventSelected();
                    break;
                case EventCompetitionSelectionType.Competition:
                case EventCompetitionSelectionType.Go:
                    // Same Final-go rule as the ShowPerformances setter; it must run before
                    // UpdateData because the filter reads _selectedCompetition.
                    if (HasFinal && !ShowPerformances)
                    {
                        _selectedCompetition =
                            EventCompetitionSelection.CompetitionCollection.FirstOrDefault(c => c.GoType == GoType.Final);
                    }
                    else
                    {
                        _selectedCompetition = SelectedCompetition;
                    }
                    await UpdateData();
                    break;
            }
        }

        /// <summary>
        /// The payload lists the competition event ids touched by the drop, and only the nodes
        /// holding one of them reload their competitors.
        /// </summary>
        public async Task Handle(EventEntryDragDropEvent message)
        {
            ShowSpinner = true;
            var competitionEventIds = message.Payload;
            await UpdateChangedSections(competitionEventIds, Root);
            ShowSpinner = false;
        }

        /// <summary>
        /// Depth-first walk of the whole tree. Children are visited even when their parent
        /// reloaded, and a null collection ends that branch.
        /// </summary>
        private async Task UpdateChangedSections(List<int?> competitionEventIds,
            ObservableCollection<CompetitionFlowViewModel> sectionViewModels)
        {
            if (sectionViewModels is null)
            {
                return;
            }
            foreach (var model in sectionViewModels)
            {
                // A null id is compared as 0, so it matches only a node whose id list contains 0.
                if (competitionEventIds.Any(c => model.CompetitionEventIds.Contains(c ?? 0)))
                {
                    await model.LoadCompetitors();
                }
                await UpdateChangedSections(competitionEventIds, model.Children);
            }
        }

        public async Task DeleteCompetitor(CompetitionFlowCompetitorModel model)
        {
            // Entries are deleted one by one. An entry with stock assigned stops the delete
            // before any entry is removed.
            if (model.EventEntries.Any(e => e.StockId.HasValue))
            {
                AddMessage(MessageType.Error, "You cannot delete an entry with a stock assigned. Remove the stock first and then delete the entry.");
                return;
            }
            foreach (var entry in model.EventEntries)
            {
                await EventEntryService.DeleteEventEntry(entry, entry.RodeoId);
            }
            // After the deletes, only the node holding this competitor reloads, found by searching
            // from the first root.
            await GetCompetition(Root.First(), model).LoadCompetitors();
        }

        /// <summary>
        /// Depth-first search for the node whose Competitors list holds this exact competitor
        /// object. It returns the first match, or null when no node in the subtree holds it.
        /// </summary>
        public CompetitionFlowViewModel GetCompetition(CompetitionFlowViewModel competition, CompetitionFlowCompetitorModel entry)
        {
            if (competition.Competitors != null && competition.Competitors.Contains(entry))
            {
                return competition;
            }
            foreach (var c in competition.Children)
            {
                competition = GetCompetition(c, entry);
                if (competition != null)
                {
                    return competition;
                }
            }
            // Reached only when neither this node nor any descendant holds the competitor.
            return default;
        }

        public async Task JudgesSheet()
        {
            var vm = IoC.Get<JudgesSheetViewModel>();
            ChangeView(vm);
        }

        public async Task Configuration()
        {
            var vm = IoC.Get<FlowConfigurationViewModel>();
            // The configuration view gets every selected event id, while Override below gets only
            // the first. Both need SelectedEvent to hold at least one event, because First throws
            // on an empty list.
            vm.SelectedEventIds = SelectedEvent.Events.Select(e => e.EventId).ToList();
            ChangeView(vm);
        }

        public async Task Override()
        {
            var vm = IoC.Get<FlowOverrideViewModel>();
            vm.SelectedEventId = SelectedEvent.Events.Select(e => e.EventId).First();
            ChangeView(vm);
        }

        public void Done()
        {
            GoHome();
        }

        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            // LoadData is not awaited, but it finishes without awaiting anything, so Root exists
            // before base activation.
            LoadData();
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Unsubscribing stops an inactive view from rebuilding on selection or drag-drop
            // messages.
            EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        public async Task LoadData()
        {
            _activeRodeoId = ActiveRodeoID ?? 0;
            // A fresh empty collection replaces any earlier tree; later reloads only clear and
            // refill it.
            Root = new ObservableCollection<CompetitionFlowViewModel>();
        }

        /// <summary>
        /// Full reload for a new event selection. Nothing happens while no event is selected.
        /// </summary>
        private async Task EventSelected()
        {
            if (SelectedEvent is null)
            {
                return;
            }
            var selectedEvent = SelectedEvent.Events.Select(e => e.EventId).First();
            var eventConfiguration = EventConfigurationService.GetEventConfigForRodeoEvent(_activeRodeoId, selectedEvent);
            // The flags come from the first selected event's configuration only, and they are set
            // before the go choice below because that choice reads HasFinal.
            IsBackToBack = eventConfiguration.BackToBack;
            UseBrackets = eventConfiguration.UseBrackets;
            HasFinal = eventConfiguration.HasFinal;
            if (HasFinal && !ShowPerformances)
            {
                _selectedCompetition =
                    EventCompetitionSelection.CompetitionCollection.FirstOrDefault(c => c.GoType == GoType.Final);
            }
            else
            {
                _selectedCompetition = SelectedCompetition;
            }
            Root.Clear();
            ShowSpinner = true;
            var selectedEvents = SelectedEvent.Events.Select(e => e.EventId).ToList();
            // Override rows, when the rodeo has any, replace the default flow rows and are used
            // exactly as stored.
            List<CompetitionFlowHeaderModel> models = CompetitionService.CompetitionFlowOverridesForRodeo(_activeRodeoId, selectedEvents);
            if (models is null || !models.Any())
            {
                models = await CompetitionService.CompetitionFlowsForRodeo(_activeRodeoId, selectedEvents);
                models = await CreateThroughFlows(models, _activeRodeoId, selectedEvents);
                foreach (var m in models)
                {
                    // Through rows are turned into Source after expansion, so CreateTree sees
                    // every feeding row as Source. The conversion runs only when no overrides
                    // exist; override rows keep their own types.
                    m.CompetitionChildType = m.CompetitionChildType == EventFlowChildType.Through
                        ? EventFlowChildType.Source
                        : m.CompetitionChildType;
                }
            }
            // Set before the tree is built because the root view model's Load receives it.
            ShowAvgCols = eventConfiguration.HasAverage;
            // With no rows, Root stays cleared from above and no tree is built.
            if (models.Any())
            {
                await UpdateData(models);
            }
            ShowSpinner = false;
            // The competition and go pickers are visible only for back-to-back events.
            EventCompetitionSelection.HideCompetitions = !IsBackToBack;
            EventCompetitionSelection.HideGos = !IsBackToBack;
        }

        /// <summary>
        /// Adds a Source row for each performance go not yet in the flow, so the Through link gets
        /// concrete sources. The list passed in is changed and also returned.
        /// </summary>
        private async Task<List<CompetitionFlowHeaderModel>> CreateThroughFlows(List<CompetitionFlowHeaderModel> models,
            int activeRodeoId, List<EventIds> selectedEvents)
        {
            var throughModels = models
                .Where(m => m.CompetitionChildType == EventFlowChildType.Through).ToList();
            foreach (var throughModel in throughModels)
            {
                // A Through row is expanded only when its flow number also has an Source row to
                // copy fields from; otherwise it is left as is.
                var model = models
                    .FirstOrDefault(m => m.FlowNumber == throughModel.FlowNumber &&
                                         m.CompetitionChildType == EventFlowChildType.Source);
                if (model is null)
                {
                    continue;
                }
                var insertedModel = models.FirstOrDefault(m =>
                    m.FlowNumber == throughModel.FlowNumber &&
                    m.CompetitionChildType == EventFlowChildType.Destination);
                // Fetched again for each Through row. existingCompetitionEventIds is also rebuilt
                // each time, so rows added for one Through row are not added again for the next.
                var existingCompetitions =
                    await CompetitionEventService.GetByEventRodeo(activeRodeoId, selectedEvents);
                var existingCompetitionEventIds = models.Select(m => m.CompetitionEventId).ToHashSet();
                // Keeps gos of the first selected event that are long gos and not yet referenced,
                // one per competition. Example: competition 5 with unreferenced gos 11 and 12 plus
                // competition 6 with go 21 yields rows for 11 and 21.
                var newCompetitions = existingCompetitions
                    .Where(c => c.EventId == selectedEvents.First()
                                && c.GoType == GoType.LongGo
                                && !existingCompetitionEventIds.Contains(c.CompetitionEventId))
                    .GroupBy(c => c.CompetitionId)
                    .Select(g => g.First())
                    .ToList();
                foreach (var competition in newCompetitions)
                {
                    // Each performance go of the first selected event that no flow row references
                    // yet becomes its own Source row, copying the flow fields of the matching
                    // Source row so it joins the same flow number.
                    var throughChild = new CompetitionFlowHeaderModel
                    {
                        SourceGoType = model.SourceGoType,
                        DestinationGoType = model.DestinationGoType,
                        CompetitionChildType = EventFlowChildType.Source,
                        FlowNumber = model.FlowNumber,
                        RodeoId = model.RodeoId,
                        CompetitionFlowId = model.CompetitionFlowId,
                        CompetitionEventFlowId = competition.CompetitionEventId,
                        CompetitionEventId = competition.CompetitionEventId,
                        GoNumber = model.GoNumber,
                        Sequence = competition.Competition.SequenceNumber,
                        CompetitionEventIds = new List<int> { competition.CompetitionEventId },
                        CompetitionId = competition.CompetitionId,
                        CompetitionName = competition.Competition.Description,
                        BracketNumber = competition.BracketId,
                        Entries = model.Entries,
                        Order = model.Order,
                        Placement = model.Placement
                    };
                    // New rows join the same list, so the later Through-to-Source conversion and
                    // CreateTree see them with the original rows.
                    models.Add(throughChild);
                }
            }

            return models;
        }

        /// <summary>
        /// Async void so the ShowPerformances setter can start it. A failed reload turns the
        /// spinner off and shows the exception text instead of leaving the spinner running.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                await UpdateData();
            }
            catch (Exception ex)
            {
                ShowSpinner = false;
                AddMessage(MessageType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Reload without rereading the event configuration. It uses the same override-or-default
        /// row loading as EventSelected and keeps the current flags.
        /// </summary>
        private async Task UpdateData()
        {
            ShowSpinner = true;
            var selectedEvents = SelectedEvent.Events.Select(e => e.EventId).ToList();
            List<CompetitionFlowHeaderModel> models = CompetitionService.CompetitionFlowOverridesForRodeo(_activeRodeoId, selectedEvents);
            if (models is null || !models.Any())
            {
                models = await CompetitionService.CompetitionFlowsForRodeo(_activeRodeoId, selectedEvents);
                models = await CreateThroughFlows(models, _activeRodeoId, selectedEvents);
                foreach (var m in models)
                {
                    m.CompetitionChildType = m.CompetitionChildType == EventFlowChildType.Through
                        ? EventFlowChildType.Source
                        : m.CompetitionChildType;
                }
            }
            // Called even with no rows, so an empty result clears the tree.
            await UpdateData(models);
            ShowSpinner = false;
        }

        private async Task UpdateData(List<CompetitionFlowHeaderModel> models)
        {
            // Rows are narrowed to one competition only when a go is chosen and performances are
            // shown.
            if (!(_selectedCompetition is null) && ShowPerformances)
            {
                models = FilterByCompetition(models);
            }
            if (models.Any())
            {
                await CreateCompetitionFlowTree(models);
            }
            else
            {
                // An empty row set, for example after the competition filter, leaves no tree at
                // all.
                Root.Clear();
            }
        }

        /// <summary>
        /// Only called with a non-empty row list. It stores the built tree in BracketTreeView and
        /// puts one newly loaded root view model in Root.
        /// </summary>
        private async Task CreateCompetitionFlowTree(List<CompetitionFlowHeaderModel> models)
        {
            var selectedEvents = SelectedEvent.Events.Select(e => e.EventId).ToList();
            var eventsCount = selectedEvents.Count;

            BracketTreeView = !models.Any()
                ?
                // Single Entry
                CreateSingleNode(_selectedCompetition)
                :
                // Multiple Entries
                CreateTree(models);
            // Root is emptied before the awaited Load, so the old tree disappears while the new
            // one loads.
            Root.Clear();
            var vmRoot = _competitionFlowViewModelFactory();
            await vmRoot.Load(BracketTreeView, IsBackToBack, SelectedEvent, ShowAvgCols);
            Root.Add(vmRoot);
        }

        /// <summary>
        /// Returns an empty hierarchy for a null competition, otherwise a root of one row holding
        /// the go's id and name.
        /// </summary>
        private FlowTreeHierarchyModel CreateSingleNode(CompetitionEvent selectedCompetition)
        {
            var hierarchy = new FlowTreeHierarchyModel();
            if (selectedCompetition is null)
            {
                return hierarchy;
            }
            hierarchy.Root = new List<CompetitionFlowHeaderModel>
            {
                new CompetitionFlowHeaderModel
                {
                    CompetitionEventId = selectedCompetition.CompetitionEventId,
                    CompetitionName = selectedCompetition.Competition.Description
                }
            };
            return hierarchy;
        }

        /// <summary>
        /// Turns flat rows into linked nodes by FlowNumber, merges duplicates and picks the tree
        /// shape. Example: flow 1 with Source row S and Destination row D gives node S with GoesTo
        /// D and node D with ComesFrom S.
        /// </summary>
        private FlowTreeHierarchyModel CreateTree(List<CompetitionFlowHeaderModel> models)
        {
            var hierarchyModels = new List<CompetitionFlowHierarchyModel>();
            foreach (var model in models)
            {
                // A feeding row lists every Destination row of its flow as a target.
                if (model.CompetitionChildType == EventFlowChildType.Source ||
                    model.CompetitionChildType == EventFlowChildType.Through)
                {
                    var source = new CompetitionFlowHierarchyModel
                    {
                        Root = model,
                        GoesTo = models.Where(m =>
                            m.FlowNumber == model.FlowNumber &&
                            m.CompetitionChildType == EventFlowChildType.Destination).Select(m =>
                            new CompetitionFlowHierarchyModel
                            {
                                Root = m
                            }).ToList()
                    };
                    hierarchyModels.Add(source);
                }
                // A Destination row lists every Source or Through row of its flow as a feeder.
                if (model.CompetitionChildType == EventFlowChildType.Destination)
                {
                    var source = new CompetitionFlowHierarchyModel
                    {
                        Root = model,
                        ComesFrom = models.Where(m =>
                            m.FlowNumber == model.FlowNumber &&
                            (m.CompetitionChildType == EventFlowChildType.Source ||
                             m.CompetitionChildType == EventFlowChildType.Through)).Select(m =>
                            new CompetitionFlowHierarchyModel
                            {
                                Root = m
                            }).ToList()
                    };
                    hierarchyModels.Add(source);
                }
            }

            // Merging adds ids to the header rows' CompetitionEventIds lists, which the GoesTo and
            // ComesFrom entries share, so the shape builders see the merged ids through those
            // links too.
            hierarchyModels = MergeModels(hierarchyModels);
            FlowTreeHierarchyModel children;
            // Back-to-back takes precedence over brackets or a final; only flows with none of them
            // use the plain hierarchy.
            if (IsBackToBack)
            {
                children = CreateSlackHierarchy(hierarchyModels);
            }
            else if (UseBrackets || HasFinal)
            {
                children = CreateFinalsHierarchy(hierarchyModels);
            }
            else
            {
                children = CreateHierarchy(hierarchyModels);
            }
            return children;
        }

        /// <summary>
        /// Keeps the first node for each competition, go number, child type and, when brackets are
        /// used, bracket. The later duplicates' own GoesTo and ComesFrom lists are dropped.
        /// Example: Source rows for events 11 and 12 of competition 5, go 1, become one node whose
        /// id list gains 12.
        /// </summary>
        private List<CompetitionFlowHierarchyModel> MergeModels(List<CompetitionFlowHierarchyModel> models)
        {
            var mergedModels = new List<CompetitionFlowHierarchyModel>();
            foreach (var model in models)
            {
                var mergedModel = mergedModels.FirstOrDefault(m =>
                    m.Root.CompetitionId == model.Root.CompetitionId && m.Root.GoNumber == model.Root.GoNumber &&
                    (!UseBrackets || m.Root.BracketNumber == model.Root.BracketNumber) &&
                    m.Root.CompetitionChildType == model.Root.CompetitionChildType);
                if (mergedModel != null)
                {
                    // Only the duplicate's CompetitionEventId is appended, not its own id list.
                    mergedModel.Root.CompetitionEventIds.Add(model.Root.CompetitionEventId);
                    continue;
                }
                mergedModels.Add(model);
            }
            return mergedModels;
        }

        /// <summary>
        /// Keeps whole flows, Destination rows included, in which a Source or Through row belongs
        /// to the selected competition. Example: competition events {11} and a Source row 11 in
        /// flow 3 keep every row of flow 3.
        /// </summary>
        private List<CompetitionFlowHeaderModel> FilterByCompetition(List<CompetitionFlowHeaderModel> models)
        {
            // Uses the picker's SelectedCompetition, not _selectedCompetition, so with a Final go
            // chosen it still filters by the picker's competition id.
            var selectedCompetitions = CompetitionService.CompetitionForRodeoEvent(_activeRodeoId,
                    SelectedEvent.Events.Select(e => e.EventId).ToList(), SelectedCompetition.CompetitionId)
                .Select(c => c.CompetitionEventId);
            var flows = models.Where(m => selectedCompetitions.Contains(m.CompetitionEventId)
                && (m.CompetitionChildType == EventFlowChildType.Source
                    || m.CompetitionChildType == EventFlowChildType.Through))
                .Select(m => m.FlowNumber);
            // Both sequences are lazy, so the flow numbers are recomputed for each row tested
            // here.
            models = models.Where(m => flows.Contains(m.FlowNumber)).ToList();
            return models;
        }

        /// <summary>
        /// Back-to-back shape: starts from the first node with no feeders and expands downstream.
        /// Nodes not reached from that start are left out of the tree.
        /// </summary>
        private FlowTreeHierarchyModel CreateSlackHierarchy(List<CompetitionFlowHierarchyModel> hierarchyModels)
        {
            var source = new CompetitionFlowHierarchyModel();
            var sources = hierarchyModels.Where(h => ((h.ComesFrom is null) || h.ComesFrom.Count == 0)).ToList();
            // With no start node, a tree wrapping an empty node is returned.
            if (sources.Count == 0)
            {
                return new FlowTreeHierarchyModel(source);
            }
            source = sources.First();
            // The first level holds the nodes fed by any of the start node's competition event
            // ids.
            var children = new FlowTreeHierarchyModel
            {
                Root = new List<CompetitionFlowHeaderModel> { source.Root },
                GoesTo = hierarchyModels.Where(h => h.ComesFrom != null
                    && h.ComesFrom.Any(c => c.Root.CompetitionEventIds.Any(s => source.Root.CompetitionEventIds.Contains(s))))
                    .Select(s => new FlowTreeHierarchyModel(s)).ToList()
            };
            CreateParent(children, hierarchyModels);
            return children;
        }

        /// <summary>
        /// Finals shape: picks an end node, one with no targets, and expands upstream. A candidate
        /// is skipped when another candidate feeds from it and it has no bracket number. The last
        /// candidate not skipped wins, and the result is an empty tree when every candidate is
        /// skipped.
        /// </summary>
        private FlowTreeHierarchyModel CreateFinalsHierarchy(List<CompetitionFlowHierarchyModel> hierarchyModels)
        {
            var sources = hierarchyModels.Where(h => (h.GoesTo is null) || h.GoesTo.Count == 0).ToList();
            var children = new FlowTreeHierarchyModel();
            foreach (var source in sources)
            {
                if (sources.Count(d => d.ComesFrom != null &&
                                       d.ComesFrom.Any(c => c.Root.CompetitionEventIds.Contains(source.Root.CompetitionEventId))
                                       && !source.Root.BracketNumber.HasValue) > 0)
                {
                    continue;
                }
                children = new FlowTreeHierarchyModel(source);
            }
            // The top call gets a fresh list, so the root itself is never folded into a sibling.
            CreateChild(children, hierarchyModels, new List<FlowTreeHierarchyModel>());
            return children;
        }

        /// <summary>
        /// Plain shape: picks a start node no other start node points to, keeping the last one, and
        /// expands downstream from it.
        /// </summary>
        private static FlowTreeHierarchyModel CreateHierarchy(List<CompetitionFlowHierarchyModel> hierarchyModels)
        {
            var sources = hierarchyModels.Where(h => h.ComesFrom is null || h.ComesFrom.Count == 0).ToList();
            var children = new FlowTreeHierarchyModel();
            foreach (var source in sources)
            {
                if (sources.Count(d => d.GoesTo.Any(c => c.Root.CompetitionEventIds.Contains(source.Root.CompetitionEventId))) > 0)
                {
                    continue;
                }
                children = new FlowTreeHierarchyModel(source);
            }
            CreateReverseChild(children, hierarchyModels);
            return children;
        }

        /// <summary>
        /// Expands a node upstream, replacing its ComesFrom with built children. It returns false
        /// when the node was a leaf folded into an earlier sibling of the same flow, and bracket
        /// when brackets are used, whose rows head to a Final go; the caller then skips adding it.
        /// </summary>
        private bool CreateChild(FlowTreeHierarchyModel newHierarchy,
            List<CompetitionFlowHierarchyModel> hierarchyModels, List<FlowTreeHierarchyModel> existingModels)
        {
            var childModels = new List<FlowTreeHierarchyModel>();
            if (newHierarchy.ComesFrom is null || !newHierarchy.ComesFrom.Any())
            {
                // existingModels holds the siblings already built under the same parent, so
                // folding only happens among siblings.
                var existing = existingModels.FirstOrDefault(e =>
                    e.CompetitionFlowId == newHierarchy.CompetitionFlowId &&
                    (!UseBrackets || e.Brackets.FirstOrDefault() == newHierarchy.Brackets.FirstOrDefault()));
                if (existing != null)
                {
                    if (existing.Root.Any(r => r.DestinationGoType == GoType.Final))
                    {
                        existing.Root.AddRange(newHierarchy.Root);
                        return false;
                    }
                }
                // A leaf with no matching sibling, or with a sibling that does not feed a Final
                // go, is kept as its own child.
                return true;
            }
            foreach (var childItem in newHierarchy.ComesFrom)
            {
                // Feeders are the nodes whose targets share an id with this item and, when the
                // item has brackets, sit in one of its brackets.
                var child = new FlowTreeHierarchyModel
                {
                    Root = childItem.Root,
                    CompetitionFlowId = childItem.CompetitionFlowId,
                    ComesFrom = hierarchyModels
                        .Where(h => h.GoesTo != null
                                    && h.GoesTo.Any(c =>
                                        childItem.CompetitionEventIds.Any(ce => c.Root.CompetitionEventIds.Contains(ce))
                                        && (childItem.Brackets is null || childItem.Brackets.Any(b =>
                                            c.Root.BracketNumber == b)))).Select(g => new FlowTreeHierarchyModel(g)).ToList()
                };
                if (CreateChild(child, hierarchyModels, childModels))
                {
                    childModels.Add(child);
                }
            }
            // Replaces the feeder list with the expanded children, minus the leaves folded into
            // siblings.
            newHierarchy.ComesFrom = childModels;
            return true;
        }

        /// <summary>
        /// Expands downstream: each target is rebuilt with the nodes fed by any of its ids.
        /// Recursion ends only at nodes with no targets.
        /// </summary>
        private static void CreateReverseChild(FlowTreeHierarchyModel newHierarchy,
            List<CompetitionFlowHierarchyModel> hierarchyModels)
        {
            var childModels = new List<FlowTreeHierarchyModel>();
            if (newHierarchy.GoesTo is null || !newHierarchy.GoesTo.Any())
            {
                return;
            }
            foreach (var childItem in newHierarchy.GoesTo)
            {
                var child = new FlowTreeHierarchyModel
                {
                    Root = childItem.Root,
                    GoesTo = hierarchyModels
                    .Where(h => h.ComesFrom != null
                                && h.ComesFrom.Any(c =>
                                    childItem.CompetitionEventIds.Contains(c.Root.CompetitionEventId)))
                    .Select(g => new FlowTreeHierarchyModel(g)).ToList()
                };
                CreateReverseChild(child, hierarchyModels);
                childModels.Add(child);
            }
            newHierarchy.GoesTo = childModels;
        }

        /// <summary>
        /// Same downstream expansion as CreateReverseChild, used for the back-to-back shape.
        /// </summary>
        private static void CreateParent(FlowTreeHierarchyModel newHierarchy,
            List<CompetitionFlowHierarchyModel> hierarchyModels)
        {
            var childModels = new List<FlowTreeHierarchyModel>();
            if (newHierarchy.GoesTo is null || !newHierarchy.GoesTo.Any())
            {
                return;
            }
            foreach (var childItem in newHierarchy.GoesTo)
            {
                var child = new FlowTreeHierarchyModel
                {
                    Root = childItem.Root,
                    GoesTo = hierarchyModels
                        .Where(h => h.ComesFrom != null
                            && h.ComesFrom.Any(c => childItem.CompetitionEventIds.Contains(c.Root.CompetitionEventId)))
                        .Select(g => new FlowTreeHierarchyModel(g)).ToList()
                };
                CreateParent(child, hierarchyModels);
                childModels.Add(child);
            }
            newHierarchy.GoesTo = childModels;
        }

        /// <summary>
        /// Sorting the Score column sorts by Score and then Position in one direction; other
        /// columns keep the grid's default sorting.
        /// </summary>
        public void GridSorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column.SortMemberPath == "Score")
            {
                var dataView = CollectionViewSource.GetDefaultView(((DataGrid)sender).ItemsSource);
                // The column's current direction is used, or Ascending when the column has none.
                var sortDirection = e.Column.SortDirection ?? System.ComponentModel.ListSortDirection.Ascending;

                dataView.SortDescriptions.Clear();
                dataView.SortDescriptions.Add(new SortDescription("Score", sortDirection));
                dataView.SortDescriptions.Add(new SortDescription("Position", sortDirection));
                // Marked handled so the grid does not replace these sort descriptions with its
                // own.
                e.Handled = true;
            }
        }

        #region Test Spot

        /// <summary>
        /// Public wrappers that let tests call private steps; TestEventSelected still needs
        /// LoadData first so Root exists.
        /// </summary>
        public async Task TestEventSelected() { await EventSelected(); }
        public FlowTreeHierarchyModel TestCreateSingleNode(CompetitionEvent selectedCompetition) { return CreateSingleNode(selectedCompetition); }
        public FlowTreeHierarchyModel TestCreateTree(List<CompetitionFlowHeaderModel> models) { return CreateTree(models); }

        #endregion
    }
}
