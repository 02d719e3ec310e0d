/*
 * Presents a flow graph of competition nodes and the edges between them for the selected rodeo
 * events, and lets the user inspect, reorder, move and delete contestants. RefreshGraph builds the
 * graph through the builder, runs the layout and assigns Graph; the Graph setter then patches
 * statuses on nodes that have no outgoing edges and restores the previous node selection. The
 * selected node decides which nodes, edges and contestants are visible. VisibleContestants is
 * cached, and the setters and handlers that change its inputs clear the cache through
 * InvalidateVisibleContestants. Messages from the shared selection control start a debounced
 * refresh and then pick a matching node, while SelectedNode writes its Go back to that control.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models.Flow;
using Jalranor.SecretarySystem.Client.Services.Flow;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class EventFlowShellViewModel : ViewModelBase, IHandle<Jalranor.SecretarySystem.Client.Events.EventCompetitionChangedEvent>
    {
        private readonly IFlowGraphBuilder _flowGraphBuilder;
        private readonly IFlowManualOverrideService _manualOverrideService;
        private readonly IFlowGraphLayoutService _layoutService;
        private readonly IEventEntryService _eventEntryService;
        private FlowGraph? _graph;
        private FlowNode? _selectedNode;
        private FlowEdge? _selectedEdge;
        private bool _isGraphViewActive;
        private bool _showThruFlow;
        /// <summary>
        /// True when the selection control shows sections and its section number is zero or below.
        /// VisibleContestants then merges the contestants of every node that shares the selected
        /// node's Go and performance number.
        /// </summary>
        private bool _isAllSectionsSelected;
        private List<FlowContestantSummary> _selectedContestants = new List<FlowContestantSummary>();
        /// <summary>
        /// Set while SavePositions writes positions. Contestant_PropertyChanged ignores those
        /// writes, and SavePositions cannot start again while it is set.
        /// </summary>
        private bool _isReordering;
        /// <summary>
        /// Null means stale. VisibleContestants rebuilds and stores the list on its next read, and
        /// InvalidateVisibleContestants resets it to null.
        /// </summary>
        private List<FlowContestantSummary>? _visibleContestantsCache;
        /// <summary>
        /// Lets a newer selection message cancel the pending debounce delay of an earlier one.
        /// </summary>
        private CancellationTokenSource? _refreshCts;
        /// <summary>
        /// Allows one RefreshGraph at a time, so builds started by overlapping messages assign
        /// Graph one after another instead of interleaving.
        /// </summary>
        private readonly SemaphoreSlim _refreshSemaphore = new SemaphoreSlim(1, 1);

        public EventFlowShellViewModel(
            IFlowGraphBuilder flowGraphBuilder,
            IFlowManualOverrideService manualOverrideService,
            IFlowGraphLayoutService layoutService,
            IEventEntryService eventEntryService,
            IEventAggregator eventAggregator = null,
            EventCompetitionSelectionViewModel eventCompetitionSelection = null)
        {
            _flowGraphBuilder = flowGraphBuilder;
            _manualOverrideService = manualOverrideService;
            _layoutService = layoutService;
            _eventEntryService = eventEntryService;
            _eventAggregator = eventAggregator;

            // Resolved from the IoC container when it is not injected. The rest of the class uses
            // this property without null checks.
            EventCompetitionSelection = eventCompetitionSelection ?? IoC.Get<EventCompetitionSelectionViewModel>();
            Title = "Event Flow Redesign";
        }

        public EventCompetitionSelectionViewModel EventCompetitionSelection { get; }

        public FlowGraph? Graph
        {
            get => _graph;
            set
            {
                // The selection is kept by id, not by reference, because a rebuilt graph holds new
                // node objects.
                var oldSelectedNodeId = _selectedNode?.NodeId;
                _graph = value;
                if (_graph != null)
                {
                    // The status fixup runs before the change notifications, so bindings never
                    // read unpatched statuses on through nodes.
                    FixupThroughFlowStatuses(_graph);
                }
                NotifyOfPropertyChange(() => Graph);
                NotifyOfPropertyChange(() => MoveToOptions);
                NotifyOfPropertyChange(() => VisibleNodes);
                NotifyOfPropertyChange(() => VisibleEdges);
                NotifyOfPropertyChange(() => CanShowThruFlow);
                InvalidateVisibleContestants();
                
                // Re-select node if possible
                if (oldSelectedNodeId != null && _graph != null)
                {
                    // If the old node is absent from the new graph this yields null, and the block
                    // below falls back to the first node.
                    SelectedNode = _graph.Nodes.FirstOrDefault(n => n.NodeId == oldSelectedNodeId);
                }

                // This also covers the first assignment, when nothing was selected before. An
                // empty graph leaves no selection.
                if (SelectedNode == null && _graph?.Nodes.Any() == true)
                {
                    SelectedNode = _graph.Nodes.First();
                }
            }
        }

        public FlowNode? SelectedNode
        {
            get => _selectedNode;
            set
            {
                // The previous node is unhooked before the switch, so its node and contestant
                // events stop reaching this view model.
                if (_selectedNode != null)
                {
                    _selectedNode.IsSelected = false;
                    _selectedNode.PropertyChanged -= SelectedNode_PropertyChanged;
                    UnsubscribeFromContestants();
                }

                _selectedNode = value;

                if (_selectedNode != null)
                {
                    _selectedNode.IsSelected = true;
                    _selectedNode.PropertyChanged += SelectedNode_PropertyChanged;
                    SubscribeToContestants();
                }

                NotifyOfPropertyChange(() => SelectedNode);
                NotifyOfPropertyChange(() => MoveToOptions);
                NotifyOfPropertyChange(() => VisibleNodes);
                NotifyOfPropertyChange(() => VisibleEdges);
                NotifyOfPropertyChange(() => CanExplainSelectedInGraph);
                NotifyOfPropertyChange(() => CanExplainSelected);
                NotifyOfPropertyChange(() => CanShowThruFlow);
                InvalidateVisibleContestants();
                NotifyOfPropertyChange(() => CanReorder);
                NotifyOfPropertyChange(() => CanSavePositions);

                // The through-flow view needs edges leaving the node. Turning it off here stops
                // the toggle from staying on for a node that cannot use it.
                if (!CanShowThruFlow)
                    ShowThruFlow = false;

                if (value != null)
                {
                    // Node and edge selection exclude each other. This cannot recurse, because
                    // SelectedEdge clears the node only when it is given a non-null value.
                    SelectedEdge = null;

                    // Selection Sync: Update selection control if needed
                    if (EventCompetitionSelection.SelectedGo != value.GoNumber)
                    {
                        EventCompetitionSelection.SelectedGo = value.GoNumber;
                    }
                }
            }
        }

        private void SelectedNode_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only search text and replacement of the list affect the visible list and the reorder
            // state; other node changes are ignored.
            if (e.PropertyName == nameof(FlowNode.SearchText) || e.PropertyName == nameof(FlowNode.Contestants))
            {
                if (e.PropertyName == nameof(FlowNode.Contestants))
                {
                    // A replaced Contestants list holds new objects, and those need the position
                    // handler.
                    SubscribeToContestants();
                }
                InvalidateVisibleContestants();
                NotifyOfPropertyChange(() => CanReorder);
                NotifyOfPropertyChange(() => CanSavePositions);
            }
        }

        private void SubscribeToContestants()
        {
            if (SelectedNode?.Contestants == null) return;
            foreach (var contestant in SelectedNode.Contestants)
            {
                // Removing the handler before adding it keeps one subscription per contestant when
                // this runs more than once for the same list.
                contestant.PropertyChanged -= Contestant_PropertyChanged;
                contestant.PropertyChanged += Contestant_PropertyChanged;
            }
        }

        private void UnsubscribeFromContestants()
        {
            if (SelectedNode?.Contestants == null) return;
            foreach (var contestant in SelectedNode.Contestants)
            {
                contestant.PropertyChanged -= Contestant_PropertyChanged;
            }
        }

        private void Contestant_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Position writes made by SavePositions are skipped, so its renumbering is not
            // mirrored onto partners partway through the loop.
            if (_isReordering) return;

            if (e.PropertyName == nameof(FlowContestantSummary.Position))
            {
                if (sender is FlowContestantSummary contestant && contestant.IsTeamEvent)
                {
                    if (contestant.PartnerEventEntryId.HasValue)
                    {
                        var partner = SelectedNode?.Contestants.FirstOrDefault(c => c.EventEntryId == contestant.PartnerEventEntryId.Value);
                        // The inequality check stops the echo. When A is set to 3, its partner B
                        // is set to 3; B's own change event then finds A already at 3 and writes
                        // nothing.
                        if (partner != null && partner.Position != contestant.Position)
                        {
                            partner.Position = contestant.Position;
                        }
                    }
                }
                NotifyOfPropertyChange(() => CanSavePositions);
            }
        }

        public async Task SavePositions()
        {
            // The _isReordering check also blocks a second save while one is still awaiting the
            // service.
            if (SelectedNode == null || !CanSavePositions || _isReordering) return;

            _isReordering = true;
            try
            {
                // Sort by current visual order (which reflects new positions)
                var contestants = SelectedNode.Contestants.OrderBy(c => c.Position).ToList();
                // Ties in Position keep their list order, because OrderBy is stable, and then
                // receive consecutive numbers. Team partners share one number.
                int newPos = 0;
                // Example: X at 2, Y at 1, Z at 1 and W at 5, where Y is a team entry naming Z as
                // its partner, sort to Y, Z, X, W. Y gets 1 and both Y and Z are saved as 1. Z
                // copies 1 from Y and is skipped. X gets 2 and W gets 3.
                for (int i = 0; i < contestants.Count; i++)
                {
                    var contestant = contestants[i];
                    // An earlier entry naming this one as its partner has already written its position.
                    var earlierPartner = contestants.Take(i).FirstOrDefault(c => c.IsTeamEvent && c.PartnerEventEntryId == contestant.EventEntryId);
                    if (earlierPartner != null)
                    {
                        contestant.Position = earlierPartner.Position;
                        continue;
                    }
                    newPos++;
                    contestant.Position = newPos;

                    // Entries are saved one call at a time. If the service throws, earlier entries
                    // stay saved, later ones keep their old stored positions, and the finally
                    // block still clears the flag.
                    await _eventEntryService.UpdatePosition(contestant.EventEntryId, newPos);

                    if (contestant.IsTeamEvent && contestant.PartnerEventEntryId.HasValue)
                    {
                        // The partner is stored with the same number here. When the partner's own
                        // turn comes later in the loop, the check above skips it, because this
                        // entry names it.
                        await _eventEntryService.UpdatePosition(contestant.PartnerEventEntryId.Value, newPos);
                    }
                }

                // Finalize UI to trigger datagrid refresh and re-sort
                SelectedNode.Contestants = contestants;
                NotifyOfPropertyChange(() => VisibleContestants);
                NotifyOfPropertyChange(() => CanSavePositions);
            }
            finally
            {
                _isReordering = false;
            }
        }

        /// <summary>
        /// Saving follows the same rule as reordering.
        /// </summary>
        public bool CanSavePositions => CanReorder;

        public bool CanReorder
        {
            get
            {
                // Positions are locked once any contestant in the node has a score.
                return SelectedNode != null && !SelectedNode.Contestants.Any(c => c.HasScore);
            }
        }

        public IEnumerable<FlowNode> VisibleNodes
        {
            get
            {
                if (Graph == null) return Enumerable.Empty<FlowNode>();
                if (SelectedNode == null) return Graph.Nodes;

                // When Node A is selected, only show A and its direct descendants
                var directDescendantIds = Graph.Edges
                    .Where(e => e.SourceNodeId == SelectedNode.NodeId)
                    .Select(e => e.TargetNodeId)
                    .Distinct()
                    .ToList();

                return Graph.Nodes.Where(n => n.NodeId == SelectedNode.NodeId || directDescendantIds.Contains(n.NodeId)).ToList();
            }
        }

        public IEnumerable<FlowEdge> VisibleEdges
        {
            get
            {
                if (Graph == null) return Enumerable.Empty<FlowEdge>();
                // With no selection every edge is shown. Otherwise only the edges leaving the
                // selected node are shown, which matches VisibleNodes.
                if (SelectedNode == null) return Graph.Edges;

                // Show only edges originating from the selected node
                return Graph.Edges.Where(e => e.SourceNodeId == SelectedNode.NodeId).ToList();
            }
        }

        public FlowEdge? SelectedEdge
        {
            get => _selectedEdge;
            set
            {
                _selectedEdge = value;
                NotifyOfPropertyChange(() => SelectedEdge);
                if (value != null) SelectedNode = null;
            }
        }

        public bool ShowThruFlow
        {
            get => _showThruFlow;
            set
            {
                _showThruFlow = value;
                NotifyOfPropertyChange(() => ShowThruFlow);
                InvalidateVisibleContestants();
            }
        }

        public bool CanShowThruFlow
        {
            get
            {
                // True only when at least one edge leaves the selected node.
                return SelectedNode != null && Graph != null && Graph.Edges.Any(e => e.SourceNodeId == SelectedNode.NodeId);
            }
        }

        public IEnumerable<FlowContestantSummary> VisibleContestants
        {
            get
            {
                if (SelectedNode == null) return Enumerable.Empty<FlowContestantSummary>();
                // The cached list is returned until InvalidateVisibleContestants runs. Changes to
                // SearchText and to the list reach that method through
                // SelectedNode_PropertyChanged.
                if (_visibleContestantsCache != null) return _visibleContestantsCache;

                IEnumerable<FlowContestantSummary> result;
                // Through-flow mode collects every node tied to the selected node's flows, and
                // then keeps only the contestants of those nodes.
                if (ShowThruFlow && Graph != null)
                {
                    // 1. Find all flow IDs of edges touching the selected node
                    var flowIds = Graph.Edges
                        .Where(e => e.SourceNodeId == SelectedNode.NodeId || e.TargetNodeId == SelectedNode.NodeId)
                        .Select(e => GetFlowIdFromEdge(e))
                        .Where(id => id != null)
                        .Distinct()
                        .ToList();

                    // 2. Find all subsequent nodes (destinations) for those flow IDs
                    var flowDestinations = Graph.Edges
                        .Where(e => flowIds.Contains(GetFlowIdFromEdge(e)))
                        .Select(e => e.TargetNodeId)
                        .Distinct()
                        .ToList();

                    // 3. Gather the source nodes of those flows, plus Go rounds of this event that have no edges yet.
                    var flowNodeIds = GetThroughFlows(flowDestinations, flowIds, Graph.Edges);

                    // Add selected node
                    if (!flowNodeIds.Contains(SelectedNode.NodeId))
                    {
                        flowNodeIds.Add(SelectedNode.NodeId);
                    }

                    // Only nodes in the selected node's Go are kept, so predecessors from other Go
                    // rounds add nothing. Duplicates collapse by key: a team entry with a team id
                    // uses team and Go, for example team 12 in Go 1 gives "Team_12_1"; every other
                    // entry uses member and competition event. The advancing copy wins, and after
                    // that an eliminated copy.
                    result = Graph.Nodes
                        .Where(n => flowNodeIds.Contains(n.NodeId) && n.GoNumber == SelectedNode.GoNumber)
                        .SelectMany(n => n.Contestants)
                        .GroupBy(c => c.IsTeamEvent && c.TeamId.HasValue ? $"Team_{c.TeamId}_{c.GoNumber}" : $"Member_{c.MemberId}_{c.CompetitionEventId}")
                        .Select(g => g.OrderByDescending(c => c.IsAdvancing).ThenByDescending(c => c.IsEliminated).First())
                        .ToList();
                }
                else if (_isAllSectionsSelected && Graph != null)
                {
                    // Aggregate contestants from all competitions within the same section and GO
                    result = Graph.Nodes
                        .Where(n => n.GoNumber == SelectedNode.GoNumber && n.PerformanceNumber == SelectedNode.PerformanceNumber)
                        .SelectMany(n => n.Contestants)
                        .GroupBy(c => c.IsTeamEvent && c.TeamId.HasValue ? $"Team_{c.TeamId}_{c.GoNumber}" : $"Member_{c.MemberId}_{c.CompetitionEventId}")
                        .Select(g => g.First())
                        .ToList();
                }
                else
                {
                    // This branch and the all-sections branch above keep the first copy of each
                    // key, unlike the through-flow branch, which ranks copies by status.
                    result = SelectedNode.Contestants
                        .GroupBy(c => c.IsTeamEvent && c.TeamId.HasValue ? $"Team_{c.TeamId}_{c.GoNumber}" : $"Member_{c.MemberId}_{c.CompetitionEventId}")
                        .Select(g => g.First())
                        .ToList();
                }

                // The search is a case-insensitive substring match on Name. Whitespace-only search
                // text filters nothing.
                if (!string.IsNullOrWhiteSpace(SelectedNode.SearchText))
                {
                    result = result.Where(c => c.Name.IndexOf(SelectedNode.SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
                }

                // The list is materialized so later reads return the same filtered list without
                // running the query again.
                _visibleContestantsCache = result.ToList();
                return _visibleContestantsCache;
            }
        }

        /// <summary>
        /// Returns the source node ids that feed the given flows or destinations. It adds the ids
        /// of long-Go competition events of the graph's event that appear on no edge. It reads
        /// Graph without a null check; VisibleContestants calls it only when Graph is set.
        /// </summary>
        private List<string> GetThroughFlows(List<string> flowDestinations, List<string> flowIds, List<FlowEdge> graphEdges)
        {
            // 1. Include standard edge-based predecessors
            var nodeIds = graphEdges
                .Where(e => flowIds.Contains(GetFlowIdFromEdge(e)) || flowDestinations.Contains(e.TargetNodeId))
                .Select(e => e.SourceNodeId)
                .Distinct()
                .ToList();

            // 2. Identify "Missing" nodes that are also predecessors for the target.
            // These are Go competition nodes of the same event that have NO edges yet.
            var existingCompetitionEventIds = graphEdges
                .SelectMany(e => new[] {
                    int.TryParse(e.SourceNodeId, out var s) ? s : 0,
                    int.TryParse(e.TargetNodeId, out var t) ? t : 0
                })
                .Where(id => id > 0)
                .ToHashSet();

            // Edge endpoints that parse as positive integers count as competition event ids.
            // Non-numeric ids become 0 and are filtered out above, so they never hide a
            // competition event from the missing list.
            var zensavanEventId = (EventIds)Graph!.EventId;
            var missingPredecessors = EventCompetitionSelection.CompetitionCollection
                .Where(c => c.EventId == zensavanEventId && 
                            c.GoType == GoType.LongGo && 
                            !existingCompetitionEventIds.Contains(c.CompetitionEventId))
                .Select(c => c.CompetitionEventId.ToString())
                .ToList();

            nodeIds.AddRange(missingPredecessors);

            return nodeIds.Distinct().ToList();
        }

        /// <summary>
        /// Copies advancement status onto contestants of nodes that have no outgoing edges. The
        /// status comes from matching contestants in other nodes of the same Go that do have
        /// outgoing edges. Nodes whose Go is zero or below are left alone.
        /// </summary>
        private void FixupThroughFlowStatuses(FlowGraph graph)
        {
            if (graph == null || !graph.Nodes.Any()) return;

            // Nodes that serve as "through" nodes (they have no outgoing edges in this section).
            var nodesWithOutgoingEdges = graph.Edges.Select(e => e.SourceNodeId).ToHashSet();
            var nodesWithoutOutgoingEdges = graph.Nodes.Where(n => !nodesWithOutgoingEdges.Contains(n.NodeId) && n.GoNumber > 0).ToList();

            if (!nodesWithoutOutgoingEdges.Any()) return;

            foreach (var thruNode in nodesWithoutOutgoingEdges)
            {
                // Find source nodes that bridge into this "through" node.
                // A source node bridges if it has the same GoNumber and has outgoing edges.
                var bridgingNodes = graph.Nodes
                    .Where(n => n.NodeId != thruNode.NodeId && 
                                n.GoNumber == thruNode.GoNumber && 
                                nodesWithOutgoingEdges.Contains(n.NodeId))
                    .ToList();

                // When no other node in the same Go has outgoing edges, the through node keeps its
                // own statuses.
                if (bridgingNodes.Any())
                {
                    // The through node joins the pool, so its own contestants always find a key.
                    // The best record can therefore also be its own.
                    bridgingNodes.Add(thruNode);
                    // The key is member id and team id; a null team id leaves the part after the
                    // underscore empty, so member 5 with no team gives "5_". GroupBy makes the
                    // keys unique, so ToDictionary cannot meet a duplicate.
                    var advancedStatuses = bridgingNodes
                        .SelectMany(s => s.Contestants)
                        .GroupBy(c => $"{c.MemberId}_{c.TeamId}")
                        .ToDictionary(g => g.Key, g => g.OrderByDescending(c => c.IsAdvancing).ThenByDescending(c => c.IsEliminated).First());
                        
                    foreach (var contestant in thruNode.Contestants)
                    {
                        // Example: member 5 is advancing in a bridging node and not advancing
                        // here, so the advancing flag and the destination are copied onto this
                        // contestant.
                        if (advancedStatuses.TryGetValue($"{contestant.MemberId}_{contestant.TeamId}", out var source))
                        {
                            contestant.IsAdvancing = source.IsAdvancing;
                            contestant.AdvancingTo = source.AdvancingTo;
                            contestant.AdvancingToSortValue = source.AdvancingToSortValue;
                            contestant.IsEliminated = source.IsEliminated;
                            contestant.HasTurnoutAffectsPayout = source.HasTurnoutAffectsPayout;
                            contestant.HasTurnoutNotAffectsPayout = source.HasTurnoutNotAffectsPayout;
                        }
                    }
                    // The totals are recounted from the patched flags, so the node counts match
                    // its contestants.
                    thruNode.AdvancingCount = thruNode.Contestants.Count(c => c.IsAdvancing);
                    thruNode.EliminatedCount = thruNode.Contestants.Count(c => c.IsEliminated);
                }
            }
        }

        /// <summary>
        /// Takes the first underscore-separated part of the edge id; override ids keep two parts.
        /// "override_7_3" gives "override_7", "12_4" gives "12", and "override_7", which has only
        /// two parts, gives "override". A null edge or an empty id gives null, and callers filter
        /// that out.
        /// </summary>
        private string? GetFlowIdFromEdge(FlowEdge? e)
        {
            if (string.IsNullOrEmpty(e?.EdgeId)) return null;
            var parts = e!.EdgeId.Split('_');
            if (parts.Length > 2 && parts[0] == "override")
            {
                return parts[0] + "_" + parts[1];
            }
            return parts[0];
        }

        /// <summary>
        /// Clears the cache and notifies, so the next binding read rebuilds VisibleContestants.
        /// </summary>
        private void InvalidateVisibleContestants()
        {
            _visibleContestantsCache = null;
            NotifyOfPropertyChange(() => VisibleContestants);
        }

        public List<FlowContestantSummary> SelectedContestants
        {
            get => _selectedContestants;
            set
            {
                _selectedContestants = value;
                NotifyOfPropertyChange(() => SelectedContestants);
                // A change in the grid selection re-evaluates whether the move action is
                // available.
                NotifyOfPropertyChange(() => CanMoveSelected);
            }
        }

        public IEnumerable<FlowNode> MoveToOptions
        {
            get
            {
                // Lists every other node of the selected node's event, or every node when nothing
                // is selected. Nodes are ordered by start date, with undated nodes last, then by
                // performance number. The query is not materialized, so each enumeration reads
                // Graph again.
                return Graph?.Nodes
                    .Where(n => n.NodeId != SelectedNode?.NodeId && (SelectedNode == null || n.EventId == SelectedNode.EventId))
                    .OrderBy(n => n.StartDate ?? DateTime.MaxValue)
                    .ThenBy(n => n.PerformanceNumber) ?? Enumerable.Empty<FlowNode>();
            }
        }

        public bool CanMoveSelected
        {
            get
            {
                return SelectedContestants.Any() && SelectedNode != null;
            }
        }

        public bool CanExplainSelected
        {
            get
            {
                return SelectedNode != null;
            }
        }

        public bool CanExplainSelectedInGraph
        {
            get
            {
                return SelectedNode != null;
            }
        }

        public void OnSelectionChanged(DataGrid grid)
        {
            if (grid?.SelectedItems != null)
            {
                // The list is replaced on each grid change so that the setter raises
                // CanMoveSelected. Cast expects every selected row to be a FlowContestantSummary.
                SelectedContestants = grid.SelectedItems.Cast<FlowContestantSummary>().ToList();
            }
        }

        public async Task MoveSelectedTo(FlowNode targetNode)
        {
            if (targetNode == null || SelectedNode == null || !CanMoveSelected) return;

            var successes = new List<string>();
            var failures = new List<string>();
            bool anySuccess = false;

            // Group contestants by their source competition event to ensure we pass the correct SourceCompetitionEventId.
            var groupedContestants = SelectedContestants.GroupBy(c => c.CompetitionEventId);
            bool partnerWarningAdded = false;

            foreach (var group in groupedContestants)
            {
                // Makes one service call per source competition event, carrying that group's
                // member ids.
                var memberIds = group.Select(c => c.MemberId).ToList();
                var response = await _manualOverrideService.MoveContestants(RodeoId, memberIds, group.Key, targetNode.CompetitionEventId);

                if (response.Success)
                {
                    anySuccess = true;
                    if (!string.IsNullOrEmpty(response.Message))
                    {
                        successes.Add(response.Message);
                    }

                    // Handle cross-event partner moves (Heel Team Roping: Header 3 -> Heeler 4)
                    var crossEventTeamEntries = group.Where(c => c.IsTeamEvent && c.PartnerMemberId.HasValue && c.PartnerCompetitionEventId.HasValue).ToList();
                    if (crossEventTeamEntries.Any())
                    {
                        // TRHD and TRHL map to each other; any other event maps to itself.
                        int partnerEventId = SelectedNode.EventId == (int)EventIds.TRHD ? (int)EventIds.TRHL : (SelectedNode.EventId == (int)EventIds.TRHL ? (int)EventIds.TRHD : SelectedNode.EventId);
                        // The partner's target must share the chosen node's competition, section
                        // and Go within the partner event.
                        var partnerTargetNode = Graph.Nodes.FirstOrDefault(n =>
                            n.EventId == partnerEventId && n.CompetitionId == targetNode.CompetitionId && n.SectionNumber == targetNode.SectionNumber && n.GoNumber == targetNode.GoNumber);

                        if (partnerTargetNode != null)
                        {
                            // Partners are grouped by their own competition event, because they
                            // may come from different ones.
                            var groupedPartners = crossEventTeamEntries.GroupBy(p => p.PartnerCompetitionEventId!.Value);
                            foreach (var pGroup in groupedPartners)
                            {
                                await _manualOverrideService.MoveContestants(RodeoId, pGroup.Select(p => p.PartnerMemberId!.Value).ToList(), pGroup.Key, partnerTargetNode.CompetitionEventId);
                            }
                        }
                        else
                        {
                            // The note is added once per call, even when several groups have no
                            // partner target.
                            if (!partnerWarningAdded)
                            {
                                successes.Add($"Note: Partners were not moved automatically because a matching {(SelectedNode.EventId == (int)EventIds.TRHD ? "Heeler" : "Header")} competition event was not found.");
                                partnerWarningAdded = true;
                            }
                        }
                    }
                }
                else
                {
                    failures.Add(response.Message);
                }
            }

            // The graph is rebuilt when at least one group moved, even if others failed. Failures
            // are shown in a separate message after that.
            if (anySuccess)
            {
                if (successes.Any())
                {
                    ShowMessage("Move Result", string.Join(Environment.NewLine, successes));
                }
                await RefreshGraph();
            }

            if (failures.Any())
            {
                ShowMessage("Move Failed", string.Join(Environment.NewLine, failures));
            }
        }

        public async Task MoveContestantTo(FlowContestantSummary? contestant, SelectionChangedEventArgs e)
        {
            if (contestant == null || e?.AddedItems == null || e.AddedItems.Count == 0 || SelectedNode == null) return;

            // The target is the first newly selected item in the selection-changed event; anything
            // that is not a FlowNode is ignored.
            var targetNode = e.AddedItems[0] as FlowNode;
            if (targetNode == null) return;

            // If already advancing, prevent duplicate move
            if (contestant.IsAdvancing && !string.IsNullOrEmpty(contestant.AdvancingTo))
            {
                // AdvancingTo is read as titles joined by a comma and a space. Example: "Go 2,
                // Final" splits into two titles, so choosing a node titled "Final" does nothing.
                var advancingDestinations = contestant.AdvancingTo.Split(new[] { ", " }, StringSplitOptions.None);
                if (advancingDestinations.Contains(targetNode.Title))
                {
                    return; // Already there
                }
            }

            try
            {
                // Unlike MoveSelectedTo, this call passes the team id along with the single
                // member.
                var response = await _manualOverrideService.MoveContestants(RodeoId,
                    new List<int> { contestant.MemberId },
                    contestant.CompetitionEventId,
                    targetNode.CompetitionEventId,
                    contestant.TeamId);

                if (response.Success)
                {
                    // Handle cross-event partner move (Header <-> Heeler)
                    if (contestant.IsTeamEvent && contestant.PartnerMemberId.HasValue && contestant.PartnerCompetitionEventId.HasValue)
                    {
                        // TRHD and TRHL map to each other here as well; any other event maps to
                        // itself.
                        int partnerEventId = SelectedNode.EventId == (int)EventIds.TRHD ? (int)EventIds.TRHL : (SelectedNode.EventId == (int)EventIds.TRHL ? (int)EventIds.TRHD : SelectedNode.EventId);
                        var partnerTargetNode = Graph.Nodes.FirstOrDefault(n =>
                            n.EventId == partnerEventId && n.CompetitionId == targetNode.CompetitionId && n.SectionNumber == targetNode.SectionNumber && n.GoNumber == targetNode.GoNumber);

                        if (partnerTargetNode != null)
                        {
                            var partnerResponse = await _manualOverrideService.MoveContestants(RodeoId,
                                new List<int> { contestant.PartnerMemberId.Value },
                                contestant.PartnerCompetitionEventId.Value,
                                partnerTargetNode.CompetitionEventId,
                                contestant.TeamId);

                            // Only the partner failure is reported here. The first move stays in
                            // place, and the refresh below still runs.
                            if (!partnerResponse.Success)
                            {
                                ShowMessage("Partner Move Failed", $"The header was moved but the partner could not be moved: {partnerResponse.Message}");
                            }
                        }
                        else
                        {
                            ShowMessage("Partner Move Warning", $"The partner could not be moved automatically because a matching {(SelectedNode.EventId == (int)EventIds.TRHD ? "Heeler" : "Header")} competition event was not found for the target selection.");
                        }
                    }

                    if (!string.IsNullOrEmpty(response.Message))
                    {
                        ShowMessage("Move Result", response.Message);
                    }
                    await RefreshGraph();
                }
                else
                {
                    ShowMessage("Move Failed", response.Message);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the service calls or the refresh is shown as a message
                // instead of reaching the caller.
                ShowMessage("Error", $"An unexpected error occurred: {ex.Message}");
            }
        }

        public async Task ExplainSelected()
        {
            if (!CanExplainSelectedInGraph) return;
            // The guard above ensures a node is selected, which the null-forgiving operator relies
            // on.
            var response = await _manualOverrideService.ExplainEventAdvancement(RodeoId, SelectedNode!.CompetitionEventId);
            ShowMessage("Advancement Explanation", response);
        }

        public async Task ExplainSelectedInGraph()
        {
            if (!CanExplainSelectedInGraph) return;
            var response = await _manualOverrideService.ExplainEventAdvancement(RodeoId, SelectedNode!.CompetitionEventId);
            ShowMessage("Event Advancement Explanation", response);
        }

        public bool IsGraphViewActive
        {
            get => _isGraphViewActive;
            set
            {
                _isGraphViewActive = value;
                NotifyOfPropertyChange(() => IsGraphViewActive);
                // One field backs both views, and IsFocusViewActive is its inverse, so this setter
                // raises both notifications.
                NotifyOfPropertyChange(() => IsFocusViewActive);
            }
        }

        public bool IsFocusViewActive
        {
            get => !IsGraphViewActive;
            set
            {
                // Writing the focus flag goes through IsGraphViewActive, so both notifications
                // fire.
                IsGraphViewActive = !value;
            }
        }

        public void ShowFocusView()
        {
            IsFocusViewActive = true;
        }

        public void ShowGraphView()
        {
            IsGraphViewActive = true;
        }

        public void SelectNode(FlowNode? node)
        {
            // Null input from the view is ignored instead of clearing the selection.
            if (node == null) return;
            SelectedNode = node;
        }

        public void SelectEdge(FlowEdge? edge)
        {
            // Null input from the view is ignored instead of clearing the selection.
            if (edge == null) return;
            SelectedEdge = edge;
        }

        public async Task DeleteContestant(FlowContestantSummary? contestant)
        {
            // Entries the contestant marks as not deletable are skipped without asking.
            if (contestant == null || !contestant.CanDelete) return;

            if (AskYesNoQuestion("Delete Entry", $"Are you sure you want to delete the entry for {contestant.Name}?"))
            {
                try
                {
                    var entry = await _eventEntryService.Get(contestant.EventEntryId, true, true);
                    if (entry != null)
                    {
                        await _eventEntryService.DeleteEventEntry(entry, RodeoId);
                        
                        // If it's a team event and we have partner info, delete it too
                        if (contestant.IsTeamEvent && contestant.PartnerEventEntryId.HasValue)
                        {
                            var partner = await _eventEntryService.Get(contestant.PartnerEventEntryId.Value, true, true);
                            if (partner != null)
                            {
                                await _eventEntryService.DeleteEventEntry(partner, RodeoId);
                            }
                        }
                        
                        // The refresh runs only after the main entry was found and deleted. If Get
                        // returns null, nothing changes and no message is shown.
                        await RefreshGraph();
                    }
                }
                catch (Exception ex)
                {
                    ShowMessage("Delete Failed", $"An error occurred while deleting the entry: {ex.Message}");
                }
            }
        }

        public override async void Handle(RodeoChangedEvent message)
        {
            base.Handle(message);
            // The graph is rebuilt after the base handler has run for the new rodeo.
            await RefreshGraph();
        }

        public async void Handle(EventCompetitionChangedEvent message)
        {
            // All-sections mode is set from the message before any refresh, so the cached
            // contestants are dropped at once.
            _isAllSectionsSelected = message.Payload.Section <= 0 && EventCompetitionSelection.ShowSection;
            InvalidateVisibleContestants();

            if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Event ||
                message.Payload.ChangedSelection == EventCompetitionSelectionType.Rodeo ||
                message.Payload.ChangedSelection == EventCompetitionSelectionType.Section ||
                message.Payload.ChangedSelection == EventCompetitionSelectionType.Go ||
                message.Payload.ChangedSelection == EventCompetitionSelectionType.Competition)
            {
                // Debounce: a newer message cancels this delay, so a burst of selection changes
                // each arriving within 100 ms of the last ends in one refresh. Other selection
                // types skip the refresh.
                _refreshCts?.Cancel();
                _refreshCts = new CancellationTokenSource();
                var token = _refreshCts.Token;

                try
                {
                    await Task.Delay(100, token);
                    // Cancellation during the delay throws TaskCanceledException, which is
                    // swallowed below. Execution then still reaches the selection sync, using the
                    // current graph.
                    if (!token.IsCancellationRequested)
                    {
                        await RefreshGraph();
                    }
                }
                catch (TaskCanceledException) { }
            }

            // Sync graph selection with shared selection control
            if (Graph?.Nodes != null)
            {
                FlowNode? targetNode = null;

                // Prioritize specific competition event if available
                if (message.Payload.AllCompetitionEvents != null && message.Payload.AllCompetitionEvents.Any())
                {
                    // Only the first competition event in the payload is tried.
                    var selectedId = message.Payload.AllCompetitionEvents.First().CompetitionEventId;
                    targetNode = Graph.Nodes.FirstOrDefault(n => n.CompetitionEventId == selectedId);
                }

                // Fallback to Section/GO matching if specific competition event node isn't found or not provided
                if (targetNode == null)
                {
                    // Fallback: the first node in the payload's Go, narrowed to the payload's
                    // competition when one is set.
                    targetNode = Graph.Nodes.FirstOrDefault(n =>
                        n.GoNumber == message.Payload.Go &&
                        (message.Payload.Competition == null || n.CompetitionEventId == message.Payload.Competition.CompetitionEventId));
                }

                // Skipping an unchanged node avoids running the SelectedNode setter and all its
                // notifications again.
                if (targetNode != null && targetNode != SelectedNode)
                {
                    SelectedNode = targetNode;
                }
            }
        }

        private async Task RefreshGraph()
        {
            var selectedRodeoEvent = EventCompetitionSelection.SelectedRodeoEvent;
            // Returns before taking the semaphore when no rodeo event is selected, and the current
            // graph stays in place.
            if (selectedRodeoEvent == null) return;

            // Waiting callers queue here, and each one builds its own graph after the previous one
            // finishes.
            await _refreshSemaphore.WaitAsync();
            try
            {
                using var logger = new Helpers.PerformanceLogger("RefreshGraph", RodeoId);
                
                logger.StartStep("BuildGraph");
                var selectedEvents = selectedRodeoEvent.Events.Select(e => e.EventId).ToList();
                // Prefers the first item of the multi-selection, then the single selected
                // competition, and is otherwise null.
                int? selectedCompId = EventCompetitionSelection.AllSelectedCompetitionEvents?.FirstOrDefault()?.CompetitionEventId ?? EventCompetitionSelection.SelectedCompetition?.CompetitionEventId;

                // Recomputed here as well as in the message handler, so activation and rodeo
                // changes also set all-sections mode.
                _isAllSectionsSelected = EventCompetitionSelection.SelectedSectionNumber <= 0 && EventCompetitionSelection.ShowSection;
                InvalidateVisibleContestants();

                var graph = await _flowGraphBuilder.BuildGraph(RodeoId, selectedEvents, selectedCompId);

                logger.StartStep("LayoutGraph");
                // Layout runs on the new graph before it is assigned, so bindings see the laid-out
                // graph on their first read.
                _layoutService.LayoutGraph(graph);

                logger.StartStep("UpdateGraphProperty");
                Graph = graph;
                
                logger.Complete(true);
            }
            finally
            {
                // Released in finally so that a failed build does not block later refreshes.
                _refreshSemaphore.Release();
            }
        }

        protected override async void OnActivate()
        {
            base.OnActivate();
            // Subscribes on activation and unsubscribes on deactivation, so messages are handled
            // only while this view is active.
            EventAggregator.Subscribe(this);
            await RefreshGraph();
        }

        protected override void OnDeactivate(bool close)
        {
            EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }

        public void Done()
        {
            GoHome();
        }
    }
}
