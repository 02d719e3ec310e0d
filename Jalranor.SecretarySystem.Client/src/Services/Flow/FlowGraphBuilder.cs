/*
 * Builds a flow graph for a rodeo: one node per competition event, with its contestants and their
 * scores, standings and team partners, plus edges that show how contestants advance between
 * events. BuildGraph loads entries, standings and rides in batches up front, so the per-contestant
 * projection reads from in-memory lookups instead of querying per node. Edges come from per-rodeo
 * flow overrides when any exist; otherwise they come from the regular competition flows. Later
 * passes walk the edges to mark advancing and eliminated contestants, and the warning service then
 * inspects the finished graph. The two caches are cleared at the start of every build.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models.Flow;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    public class FlowGraphBuilder : IFlowGraphBuilder
    {
        /// <summary>
        /// Data services and the two flow helpers are injected once and used only inside
        /// BuildGraph, which reads every piece of graph data through them.
        /// </summary>
        private readonly ICompetitionService _competitionService;
        private readonly ICompetitionEventService _competitionEventService;
        private readonly IEventEntryService _eventEntryService;
        private readonly IStandingsService _standingsService;
        private readonly IRideResultService _rideResultService;
        private readonly IFlowRuleFormatter _ruleFormatter;
        private readonly IFlowWarningService _warningService;

        // Caches for N+1 query optimization (used between ClearCache calls for the same graph build)
        private readonly Dictionary<int, List<EventEntry>> _contestantCache = new Dictionary<int, List<EventEntry>>();
        /// <summary>
        /// Filled only in the fallback branch of BuildGraph, keyed by the first event id, when no
        /// flow overrides exist.
        /// </summary>
        private readonly Dictionary<int, List<CompetitionFlow>> _flowCache = new Dictionary<int, List<CompetitionFlow>>();

        /// <summary>
        /// Stores each injected dependency as given; no argument is checked here.
        /// </summary>
        public FlowGraphBuilder(
            ICompetitionService competitionService,
            ICompetitionEventService competitionEventService,
            IEventEntryService eventEntryService,
            IStandingsService standingsService,
            IRideResultService rideResultService,
            IFlowRuleFormatter ruleFormatter,
            IFlowWarningService warningService)
        {
            _competitionService = competitionService;
            _competitionEventService = competitionEventService;
            _eventEntryService = eventEntryService;
            _standingsService = standingsService;
            _rideResultService = rideResultService;
            _ruleFormatter = ruleFormatter;
            _warningService = warningService;
        }

        /// <summary>
        /// BuildGraph calls this before anything else, so cached entries and flows never carry over
        /// from one build to the next through BuildGraph.
        /// </summary>
        public void ClearCache()
        {
            _contestantCache.Clear();
            _flowCache.Clear();
        }

        /// <summary>
        /// Works in five passes: nodes with contestant summaries, edges from overrides or flows,
        /// advancing flags from edges, elimination flags on completed source nodes, then warnings.
        /// The node pass must finish before the edge and advancement passes, because those look
        /// nodes up by NodeId. An empty eventIds list gives graph EventId 0, EventType.Unknown and
        /// no edges at all.
        /// </summary>
        public async Task<FlowGraph> BuildGraph(int rodeoId, List<EventIds> eventIds, int? selectedCompetitionEventId = null)
        {
            // Resets both caches so data from a previous rodeo or event cannot leak into this
            // graph.
            ClearCache();
            var graph = new FlowGraph
            {
                RodeoId = rodeoId,
                EventId = eventIds.Any() ? (int)eventIds.First() : 0
            };

            // Get all competition events for this rodeo/event
            var allCompEvents = await _competitionEventService.GetByEventRodeo(rodeoId, eventIds, true, true);

            // --- Batch-load all entries for all competition events using services ---
            var ceIds = allCompEvents.Select(ce => ce.CompetitionEventId).ToList();
            // One batched call for every competition event; the results are grouped below so each
            // node can read its entries without another query.
            var entries = await _eventEntryService.GetByCompetitionEvent(ceIds, true);
            
            // Cache contestants per competition event
            foreach (var g in entries.GroupBy(e => e.CompetitionEventId))
                _contestantCache[g.Key ?? 0] = g.ToList();

            // Build team lookup from entries
            var teamLookup = entries.Where(e => e.TeamId.HasValue).ToLookup(e => e.TeamId.Value);

            // Preload standings using services
            var worldStandings = await _standingsService.GetWorldStandings(rodeoId, eventIds);

            // Get rodeo event standings for all competition events
            var standings = await _standingsService.GetRodeoEventStandings(
                rodeoId,
                eventIds,
                allCompEvents.Select(x => x.BracketId ?? 0).ToList(),
                allCompEvents.Select(x => x.GoNumber).ToList(),
                allCompEvents.Select(x => x.CompetitionEventId).ToList());

            // Build standings lookup by MemberId for quick access
            var standingsByMember = standings
                .SelectMany(s => s.Team.Members.Select(m => new { m.MemberId, Standing = s }))
                .ToLookup(x => x.MemberId, x => x.Standing);

            // Preload all ride results for this event grouped by member
            var ridesForEvent = await _rideResultService.GetRidesForContestant(rodeoId, null, eventIds, false, null, null);
            // Covers every ride the service returns for these event ids, so a member's TopScore
            // below is drawn from all of their rides, not just one competition event.
            var ridesByMember = ridesForEvent.ToLookup(r => r.MemberId);

            // Determine if this is a timed event for placement sort direction
            var eventType = eventIds.Any() ? LegacyUtil.GetEventType(eventIds.First()) : EventType.Unknown;

            // First pass: Build base nodes from competition events
            foreach (var ce in allCompEvents)
            {
                // Each node's NodeId is the competition event id as a string; edges and the later
                // passes refer to nodes by this key.
                var node = new FlowNode
                {
                    NodeId = ce.CompetitionEventId.ToString(),
                    CompetitionEventId = ce.CompetitionEventId,
                    CompetitionId = ce.CompetitionId,
                    EventId = (int)ce.EventId,
                    GoNumber = ce.GoNumber,
                    SectionNumber = ce.SectionNumber,
                    PerformanceNumber = ce.Competition.SequenceNumber,
                    StartDate = ce.Competition.StartDate,
                    Title = ce.SectionNumber > 0
                              ? string.Format("{0} ({1})", ce.Performance, ce.SectionDescription)
                              : ce.Performance,
                    Status = ce.AllRidesComplete ? FlowNodeStatus.Completed : FlowNodeStatus.InProgress,
                    NodeType = DetermineNodeType(ce),
                    IsSelected = selectedCompetitionEventId.HasValue && ce.CompetitionEventId == selectedCompetitionEventId.Value,
                    
                    // Note: EntryCount and Contestants will be populated if EventEntries are loaded
                    EntryCount = _contestantCache.TryGetValue(ce.CompetitionEventId, out var cachedEntries) ? cachedEntries.Count : 0,
                    Contestants = (_contestantCache.TryGetValue(ce.CompetitionEventId, out var contestantEntries) ? contestantEntries : new List<EventEntry>())
                        .Select(e =>
                        {
                            // Flags start false here; the third and fourth passes set IsAdvancing
                            // and IsEliminated once edges exist. Entries with no MemberId get
                            // MemberId 0, which is also the key for the standings and ride
                            // lookups.
                            var summary = new FlowContestantSummary
                            {
                                EventEntryId = e.EventEntryId,
                                MemberId = e.MemberId ?? 0,
                                TeamId = e.TeamId,
                                CompetitionEventId = ce.CompetitionEventId,
                                GoNumber = ce.GoNumber,
                                Name = e.Member?.GetName() ?? "Unknown",
                                Position = e.CompetitionPosition,
                                IsAdvancing = false,
                                IsEliminated = false,
                                IsTimedEvent = eventType == EventType.Timed,
                                HasScore = e.RideResults != null && e.RideResults.Any(),
                                HasTurnoutAffectsPayout = e.TurnoutData != null && e.TurnoutCodeId != TurnoutCodeIds.Unknown && e.TurnoutData.AdjustsPayoff,
                                HasTurnoutNotAffectsPayout = e.TurnoutData != null && e.TurnoutCodeId != TurnoutCodeIds.Unknown && !e.TurnoutData.AdjustsPayoff
                            };

                            // Populate team partner data
                            if (e.TeamId.HasValue)
                            {
                                // The partner is looked up across all loaded entries, not just
                                // this node, so a partner entered in another competition event of
                                // the same go number is still found.
                                summary.IsTeamEvent = true;
                                // Matches on the same TeamId and the same GoNumber as this node,
                                // excluding the entry itself; if several match, the first one in
                                // load order is used.
                                var partnerEntry = teamLookup[e.TeamId.Value].FirstOrDefault(p => p.EventEntryId != e.EventEntryId && p.GoNumber == ce.GoNumber);
                                if (partnerEntry != null)
                                {
                                    // Partner fields are only set when a partner is found; a team
                                    // entry without a partner keeps IsTeamEvent true but no
                                    // partner data.
                                    summary.PartnerEventEntryId = partnerEntry.EventEntryId;
                                    summary.PartnerMemberId = partnerEntry.MemberId;
                                    summary.PartnerName = partnerEntry.Member?.GetName() ?? "Unknown";
                                    // Kept because the partner can sit in a different competition
                                    // event from this node.
                                    summary.PartnerCompetitionEventId = partnerEntry.CompetitionEventId;

                                    // Format team display name
                                    var contestantName = e.Member?.GetName() ?? "Unknown";
                                    // Member names fall back to "Unknown" so the two-line team
                                    // name is always built even when a member record is absent.
                                    var partnerName = partnerEntry.Member?.GetName() ?? "Unknown";

                                    // Check if this is breakaway roping (EventId = 4)
                                    if (ce.EventId == EventIds.LB)
                                    {
                                        // The partner's name goes first for this event; every
                                        // other team event lists the contestant first.
                                        summary.Name = $"{partnerName}{Environment.NewLine}{contestantName}";
                                    }
                                    else
                                    {
                                        // Each name sits on its own line, separated by
                                        // Environment.NewLine.
                                        summary.Name = $"{contestantName}{Environment.NewLine}{partnerName}";
                                    }

                                    // Check partner's scoring status
                                    if (partnerEntry.RideResults?.Any() == true)
                                    {
                                        // A team counts as scored if either partner has a ride
                                        // result; this only ever turns the flag on.
                                        summary.HasScore = true;
                                    }

                                    // The partner's turnout flags are ORed onto the contestant's
                                    // own flags, so a turnout on either entry shows on the
                                    // summary.
                                    if (partnerEntry.TurnoutData != null && partnerEntry.TurnoutCodeId != TurnoutCodeIds.Unknown)
                                    {
                                        // AdjustsPayoff decides which of the two turnout flags is
                                        // raised for the team.
                                        if (partnerEntry.TurnoutData.AdjustsPayoff)
                                            summary.HasTurnoutAffectsPayout = true;
                                        else
                                            summary.HasTurnoutNotAffectsPayout = true;
                                    }
                                }
                            }

                            // Populate Score from this event-specific go
                            if (eventType == EventType.Timed)
                            {
                                // Timed events keep the fastest valid time: null and
                                // zero-or-negative times are dropped, then the lowest remains.
                                // Times of 0, 14.2 and 12.8 give 12.8.
                                summary.Score = e.RideResults?
                                    .Where(r => r.TotalTime.HasValue && r.TotalTime.Value > 0)
                                    .OrderBy(r => r.TotalTime).FirstOrDefault()?.TotalTime;
                                // With no valid time the sort value is -1, which keeps unscored
                                // rows apart from every real, positive time.
                                summary.ScoreSortValue = summary.Score.HasValue && summary.Score.Value > 0
                                    ? summary.Score.Value : -1m;
                            }
                            else
                            {
                                // Scored events keep the highest TotalScore from this entry's own
                                // ride results; no results leaves Score null.
                                summary.Score = e.RideResults?
                                    .OrderByDescending(r => r.TotalScore).FirstOrDefault()?.TotalScore;
                                // Missing scores sort as 0 for scored events, unlike the -1 used
                                // for timed ones.
                                summary.ScoreSortValue = summary.Score ?? 0m;
                            }

                            // Populate Average from standings
                            var memberStanding = standingsByMember[summary.MemberId].FirstOrDefault();
                            // Without a standing, Average and Winnings are not set and only the
                            // sort value gets a fallback.
                            if (memberStanding != null)
                            {
                                // Formatted as average then count, e.g. an AverageTotal of 152.25
                                // over 2 scores gives "152.3/2" under a culture with a dot decimal
                                // separator; a null average gives an empty string.
                                summary.Average = memberStanding.AverageTotal.HasValue
                                    ? $"{memberStanding.AverageTotal.Value:N1}/{memberStanding.NumberAverageScores ?? 0}"
                                    : string.Empty;
                                // Null money parts count as 0, so 100 payoff, no ground money and
                                // 25 day money give 125.
                                summary.Winnings = (memberStanding.TotalPayoff ?? 0) + (memberStanding.TotalGroundMoney ?? 0) + (memberStanding.TotalDayMoney ?? 0);
                                var scoreCount = memberStanding.NumberAverageScores ?? 0;
                                var avg = memberStanding.AverageTotal ?? 0m;
                                // The score count dominates the value: 3 scores averaging 75.5
                                // give -2999924.5, 2 scores averaging 80 give -1999920, so more
                                // scores always mean a smaller value, with the average breaking
                                // ties within one count.
                                summary.AverageSortValue = (-scoreCount * 1000000m) + avg;
                            }
                            else
                            {
                                // -1 stands for no standing; any member with a standing and zero
                                // scores gets their plain average, which is 0 or more whenever the
                                // average isn't negative.
                                summary.AverageSortValue = -1m;
                            }

                            // Populate TopScore from this member's best ride result for this event
                            var memberRides = ridesByMember[summary.MemberId].ToList();
                            // TopScore draws on every ride the member has in these events, so it
                            // can differ from Score, which uses only this entry's own rides.
                            if (memberRides.Any())
                            {
                                if (eventType == EventType.Timed)
                                {
                                    // Same rule as Score for timed events: the lowest positive
                                    // time wins, and -1 marks that there is none.
                                    summary.TopScore = memberRides
                                        .Where(r => r.TotalTime.HasValue && r.TotalTime.Value > 0)
                                        .OrderBy(r => r.TotalTime).FirstOrDefault()?.TotalTime;
                                    summary.TopScoreSortValue = summary.TopScore.HasValue && summary.TopScore.Value > 0
                                        ? summary.TopScore.Value : -1m;
                                }
                                else
                                {
                                    // Max over nullable scores ignores nulls and returns null only
                                    // when every TotalScore is null; the sort value then falls
                                    // back to 0.
                                    summary.TopScore = memberRides.Max(r => r.TotalScore);
                                    summary.TopScoreSortValue = summary.TopScore ?? 0m;
                                }
                            }
                            else
                            {
                                // The fallback matches the score rules above: -1 for timed events
                                // and 0 for the rest.
                                summary.TopScoreSortValue = eventType == EventType.Timed ? -1m : 0m;
                            }

                            // Populate WorldStanding from preloaded world standings
                            var worldStanding = worldStandings.FirstOrDefault(ws => ws.MemberId == summary.MemberId);
                            if (worldStanding != null)
                            {
                                summary.WorldStanding = worldStanding.Place;
                            }

                            // Once every summary is built, the node's list is ordered by
                            // CompetitionPosition.
                            return summary;
                        })
                        .OrderBy(e => e.Position)
                        .ToList()
                };
                
                // Only nodes in the graph can be matched by the edge passes below; an edge to a
                // competition event outside allCompEvents is never created.
                graph.Nodes.Add(node);
            }

            // Second pass: Build edges from configured competition flows
            if (eventIds.Any())
            {
                // Overrides and flows are both looked up for the first event id only, even when
                // several ids are passed.
                var mainEventId = (int)eventIds.First();
                
                // Get all flow overrides for this rodeo/event
                var eventFlowOverrides = await _competitionService.CompetitionFlowOverridesForRodeo(rodeoId, mainEventId);
                
                // If any override exists, only overrides produce edges, and the regular flows are
                // neither loaded nor cached.
                if (eventFlowOverrides != null && eventFlowOverrides.Any())
                {
                    // Convert each override to edges directly
                    foreach (var over in eventFlowOverrides)
                    {
                        // The rule is built once per override and shared by reference across all
                        // the edges it produces.
                        var rule = new FlowRule
                        {
                            AdvancementType = over.AdvancementType,
                            FillOrder = over.FillOrder,
                            PlacementType = over.PlacementType,
                            AdvanceTopN = over.AdvanceTopN,
                            AdvanceValue = over.AdvanceValue
                        };
                        // The label is formatted once and reused on every edge from this override.
                        var ruleLabel = _ruleFormatter.FormatRule(rule);
                        
                        // Find source competition events using BracketId from the override
                        var sourceCompEvents = allCompEvents.Where(ce => ce.BracketId == over.SourceBracketId).ToList();
                        // Every source event in the source bracket connects to every event in the
                        // destination bracket; 2 sources and 3 targets give 6 edges.
                        var targetCompEvents = allCompEvents.Where(ce => ce.BracketId == over.DestinationBracketId).ToList();
                        
                        foreach (var src in sourceCompEvents)
                        {
                            foreach (var tgt in targetCompEvents)
                            {
                                // The id carries the override id plus both competition event ids,
                                // so edges from different overrides stay distinct.
                                graph.Edges.Add(new FlowEdge
                                {
                                    EdgeId = $"override_{over.CompetitionEventFlowOverrideId}_{src.CompetitionEventId}_{tgt.CompetitionEventId}",
                                    SourceNodeId = src.CompetitionEventId.ToString(),
                                    TargetNodeId = tgt.CompetitionEventId.ToString(),
                                    SourceTitle = src.Performance,
                                    TargetTitle = tgt.Performance,
                                    Rule = rule,
                                    DisplayLabel = ruleLabel
                                });
                            }
                        }
                    }
                }
                else
                {
                    // No flow overrides configured, fall back to regular flows
                    if (!_flowCache.ContainsKey(mainEventId))
                        _flowCache[mainEventId] = await _competitionService.CompetitionFlowsForRodeo(rodeoId, mainEventId);
                    
                    // Each flow lists its competition events by role: Source, Destination or
                    // Through, the last being a pass-through stage.
                    foreach (var flow in _flowCache[mainEventId])
                    {
                        var sourceCEFs = flow.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Source).ToList();
                        var downstreamCEFs = flow.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Destination).ToList();
                        // The role lists hold competition event ids only; they are matched against
                        // allCompEvents below, so flow entries for events that weren't loaded drop
                        // out.
                        var thruCEFs = flow.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Through).ToList();
                        
                        // Get unique bracket IDs for the source, downstream, and thru competition events
                        var sourceBracketIds = allCompEvents.Where(ce => sourceCEFs.Any(s => s.CompetitionEventId == ce.CompetitionEventId)).Select(ce => ce.BracketId).Distinct().ToList();
                        // Distinct bracket ids of the listed events decide whether each role is
                        // widened from a single event to a whole bracket.
                        var downstreamBracketIds = allCompEvents.Where(ce => downstreamCEFs.Any(s => s.CompetitionEventId == ce.CompetitionEventId)).Select(ce => ce.BracketId).Distinct().ToList();
                        var thruBracketIds = allCompEvents.Where(ce => thruCEFs.Any(s => s.CompetitionEventId == ce.CompetitionEventId)).Select(ce => ce.BracketId).Distinct().ToList();
                        
                        // Find all competition events in the source bracket(s) - expand to include ALL with same BracketId
                        List<CompetitionEvent> expandedSourceCompEvents;
                        // When the listed sources share the single bracket id 0 or null, only the
                        // listed events are used. Otherwise every loaded event in any of those
                        // brackets joins: listed events 11 and 12 in bracket 5 also pull in an
                        // unlisted event 13 from bracket 5.
                        if (sourceBracketIds.Count == 1 && (sourceBracketIds.First() == 0 || sourceBracketIds.First() == null))
                        {
                            expandedSourceCompEvents = allCompEvents.Where(ce => sourceCEFs.Any(s => s.CompetitionEventId == ce.CompetitionEventId)).ToList();
                        }
                        else
                        {
                            // If no source event matched, the id list is empty and so is this
                            // list, which means the flow adds no edges from sources.
                            expandedSourceCompEvents = allCompEvents.Where(ce => sourceBracketIds.Contains(ce.BracketId)).ToList();
                        }
                        
                        // Find all competition events in the downstream bracket(s) - expand to include ALL with same BracketId
                        List<CompetitionEvent> expandedDownstreamCompEvents;
                        // Same widening rule as the sources, applied to the downstream events.
                        if (downstreamBracketIds.Count == 1 && (downstreamBracketIds.First() == 0 || downstreamBracketIds.First() == null))
                        {
                            expandedDownstreamCompEvents = allCompEvents.Where(ce => downstreamCEFs.Any(s => s.CompetitionEventId == ce.CompetitionEventId)).ToList();
                        }
                        else
                        {
                            expandedDownstreamCompEvents = allCompEvents.Where(ce => downstreamBracketIds.Contains(ce.BracketId)).ToList();
                        }
                        
                        // Find all competition events in the thru bracket(s) - expand to include ALL with same BracketId
                        List<CompetitionEvent> expandedThruCompEvents;
                        // Same widening rule for pass-through events, with one addition for the
                        // non-bracket case below.
                        if (thruBracketIds.Count == 1 && (thruBracketIds.First() == 0 || thruBracketIds.First() == null))
                        {
                            // Pass-through events that aren't in a bracket are widened by go
                            // number instead: every other loaded event with the same GoNumber as
                            // the first listed one is added, unless it is already listed or is a
                            // source.
                            expandedThruCompEvents = allCompEvents.Where(ce => thruCEFs.Any(s => s.CompetitionEventId == ce.CompetitionEventId)).ToList();
                            // Add ALL other competition events with the same GoNumber that are not sources
                            expandedThruCompEvents.AddRange(allCompEvents.Where(ce => ce.GoNumber == expandedThruCompEvents.FirstOrDefault()?.GoNumber && 
                                                                                      expandedThruCompEvents.All(c => c.CompetitionEventId != ce.CompetitionEventId) &&
                                                                                      expandedSourceCompEvents.All(c => c.CompetitionEventId != ce.CompetitionEventId))
                                                                               .ToList());
                        }
                        else
                        {
                            // Bracketed pass-through events widen to every loaded event that
                            // shares their bracket ids.
                            expandedThruCompEvents = allCompEvents.Where(ce => thruBracketIds.Contains(ce.BracketId)).ToList();
                        }
                        
                        // As in the override branch, one rule and label are shared by all the
                        // edges this flow creates.
                        var rule = new FlowRule
                        {
                            AdvancementType = flow.AdvancementType,
                            FillOrder = flow.FillOrder,
                            PlacementType = flow.PlacementType,
                            AdvanceTopN = flow.AdvanceTopN,
                            AdvanceValue = flow.AdvanceValue
                        };
                        // Formatting goes through the injected formatter; this builder never
                        // builds the label text itself.
                        var ruleLabel = _ruleFormatter.FormatRule(rule);
                        
                        // Create edges from each source CE to each downstream CE in target bracket(s), and to each thru CE
                        foreach (var src in expandedSourceCompEvents)
                        {
                            // Every source connects to every downstream event, so the edge count
                            // is the product of the two list sizes.
                            foreach (var tgt in expandedDownstreamCompEvents)
                            {
                                // Edge ids are built from the flow id and both competition event
                                // ids, with no prefix, unlike override edges.
                                graph.Edges.Add(new FlowEdge
                                {
                                    EdgeId = $"{flow.CompetitionFlowId}_{src.CompetitionEventId}_{tgt.CompetitionEventId}",
                                    SourceNodeId = src.CompetitionEventId.ToString(),
                                    TargetNodeId = tgt.CompetitionEventId.ToString(),
                                    SourceTitle = src.Performance,
                                    TargetTitle = tgt.Performance,
                                    Rule = rule,
                                    DisplayLabel = ruleLabel
                                });
                            }
                            
                            // Also create edges to thru (pass-through) competition events
                            foreach (var tgt in expandedThruCompEvents)
                            {
                                // Sources also link to each pass-through event, so the graph shows
                                // both the direct route and the route through the pass-through
                                // stage.
                                graph.Edges.Add(new FlowEdge
                                {
                                    EdgeId = $"{flow.CompetitionFlowId}_{src.CompetitionEventId}_{tgt.CompetitionEventId}",
                                    SourceNodeId = src.CompetitionEventId.ToString(),
                                    TargetNodeId = tgt.CompetitionEventId.ToString(),
                                    SourceTitle = src.Performance,
                                    TargetTitle = tgt.Performance,
                                    Rule = rule,
                                    DisplayLabel = ruleLabel
                                });
                            }
                        }
                        
                        // Also create edges from thru bracket to the downstream CEs
                        foreach (var src in expandedThruCompEvents)
                        {
                            // Closes the pass-through route: each pass-through event links on to
                            // every downstream event.
                            foreach (var tgt in expandedDownstreamCompEvents)
                            {
                                // Uses the same id format as the source edges, keyed by flow and
                                // both competition event ids.
                                graph.Edges.Add(new FlowEdge
                                {
                                    EdgeId = $"{flow.CompetitionFlowId}_{src.CompetitionEventId}_{tgt.CompetitionEventId}",
                                    SourceNodeId = src.CompetitionEventId.ToString(),
                                    TargetNodeId = tgt.CompetitionEventId.ToString(),
                                    SourceTitle = src.Performance,
                                    TargetTitle = tgt.Performance,
                                    Rule = rule,
                                    DisplayLabel = ruleLabel
                                });
                            }
                        }
                    }
                }
            }

            // Third pass: Identify advancing contestants by comparing source and child events
            // Check if each contestant from source events appears in downstream events
            var nodeMap = graph.Nodes.ToDictionary(n => n.NodeId);
            
            // Cache contestants per node for efficient lookups
            var nodeContestants = graph.Nodes.ToDictionary(n => n.NodeId, n => new HashSet<string>(n.Contestants.Select(c => $"{c.MemberId}_{c.TeamId}")));
            
            // A contestant counts as advancing from a source node when the same member and team
            // key appears in that edge's target node. The key has the form MemberId_TeamId, so
            // "57_" is an individual and "57_9" is member 57 on team 9.
            foreach (var edge in graph.Edges)
            {
                // Edges whose endpoints are missing from the node map are skipped, as are edges
                // that start and end at the same competition event.
                if (!nodeMap.TryGetValue(edge.SourceNodeId, out var sourceNode) || 
                    !nodeMap.TryGetValue(edge.TargetNodeId, out var downstreamNode) ||
                    sourceNode.CompetitionEventId == downstreamNode.CompetitionEventId)
                    continue;

                // Check if any contestant from source appears in downstream
                var childContestants = nodeContestants[edge.TargetNodeId];
                
                // Find contestants in source that appear in downstream
                foreach (var contestant in sourceNode.Contestants)
                {
                    // The same key format is used to build nodeContestants, so both sides of the
                    // match agree; an individual never matches their own team entry.
                    var contestantKey = $"{contestant.MemberId}_{contestant.TeamId}";
                    if (childContestants.Contains(contestantKey))
                    {
                        // IsAdvancing is only ever set to true, so a contestant found in any
                        // target of any outgoing edge stays advancing.
                        contestant.IsAdvancing = true;
                        if (string.IsNullOrEmpty(contestant.AdvancingTo))
                        {
                            // The first target found sets the text, the sort value and TargetNode;
                            // later targets only add text to AdvancingTo.
                            contestant.AdvancingTo = downstreamNode.Title;
                            contestant.AdvancingToSortValue = downstreamNode.PerformanceNumber;
                            contestant.TargetNode = downstreamNode;
                        }
                        else if (!contestant.AdvancingTo.Contains(downstreamNode.Title))
                        {
                            // Further targets are joined with ", ", skipping a title that already
                            // appears in the text, so reaching Go 2 and then the Short Go gives
                            // "Go 2, Short Go".
                            contestant.AdvancingTo = contestant.AdvancingTo + ", " + downstreamNode.Title;
                            // The sort value keeps the first target's performance number unless
                            // that number was 0; a later target then replaces it.
                            if (contestant.AdvancingToSortValue == 0m)
                            {
                                contestant.AdvancingToSortValue = downstreamNode.PerformanceNumber;
                            }
                        }
                    }
                }
            }
            
            // Build edge lookup by source node ID for O(1) eliminated count checks
            var edgesBySource = graph.Edges.ToLookup(e => e.SourceNodeId);
            
            // Fourth pass: mark non-advancing contestants as eliminated for completed nodes
            foreach (var node in graph.Nodes)
            {
                // Set on every node, even those without outgoing edges.
                node.AdvancingCount = node.Contestants.Count(c => c.IsAdvancing);
                
                // Check if this node has ANY outgoing edges (was a source in a flow configuration)
                bool hasOutgoingEdges = edgesBySource.Contains(node.NodeId);
                
                // Mark eliminated contestants - only if this is a completed node AND has an advancement rule
                // (i.e., it was explicitly configured in the flow)
                if (node.Status == FlowNodeStatus.Completed && hasOutgoingEdges)
                {
                    // A node is counted for eliminations only if it is completed and is the source
                    // of at least one edge; on any other node EliminatedCount is not assigned here
                    // and nobody is marked eliminated.
                    node.EliminatedCount = node.Contestants.Count(c => !c.IsAdvancing);
                    foreach (var contestant in node.Contestants.Where(c => !c.IsAdvancing))
                    {
                        // Eliminated means this node was completed and the contestant was not
                        // found in any target of its outgoing edges.
                        contestant.IsEliminated = true;
                    }
                }
            }

            // Fifth pass: Detect warnings
            graph.Warnings = await _warningService.CheckForWarnings(graph);

            // The warning service has already received the fully linked graph, so warnings reflect
            // the final advancing and eliminated flags.
            return graph;
        }

        /// <summary>
        /// A BracketId makes the node a bracket whatever its GoType. Otherwise GoType.Advanced
        /// gives an advancement node, the three GoTypes listed below give a special round, and
        /// anything else gives the default type.
        /// </summary>
        private FlowNodeType DetermineNodeType(CompetitionEvent ce)
        {
            // Bracket events (with BracketId)
            if (ce.BracketId.HasValue)
                return FlowNodeType.Bracket;

            // Check GoType for special types
            if (ce.GoType == GoType.Advanced)
                return FlowNodeType.Advancement;

            // Checked after the Advanced case; since each case returns on its first match, the
            // order only matters for events that have a BracketId.
            if (ce.GoType == GoType.WinnerOnlyServesMedium ||
                ce.GoType == GoType.TieBreaker4Head ||
                ce.GoType == GoType.TieBreakerOther)
                return FlowNodeType.SpecialRound;

            // Default standard go
            return FlowNodeType.Default;
        }
    }
}
