/*
 * Scans a flow graph for three kinds of problems and returns them as one list. It flags
 * contestants placed in more than one step, completed steps that have entries but where no one
 * advanced, and steps with no edges at all. Each check appends to the same list, so the warnings
 * come out grouped in that order. The work is synchronous, and the result is wrapped in an already
 * completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Client.Models.Flow;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    public class FlowWarningService : IFlowWarningService
    {
        public Task<List<FlowWarning>> CheckForWarnings(FlowGraph graph)
        {
            var warnings = new List<FlowWarning>();
            // A null graph returns an empty list rather than throwing.
            if (graph == null)
            {
                return Task.FromResult(warnings);
            }


            // 1. Check for duplicate contestants in multiple nodes
            CheckDuplicateEntries(graph, warnings);

            // 2. Check for completed steps where no one advanced
            CheckMissingAdvancement(graph, warnings);

            // 3. Check for isolated nodes that are not part of any flow
            CheckInvalidFlow(graph, warnings);

            return Task.FromResult(warnings);
        }

        /// <summary>
        /// Maps each MemberId to the title of every node that lists it, adding one title per
        /// appearance, so a member listed twice in one node is also flagged. Example: member 42 in
        /// steps 'Go 1' and 'Short Go' gives the message "Contestant is in multiple steps: Go 1,
        /// Short Go". The message carries neither the member nor a NodeId, and Distinct only
        /// removes repeated titles from the text.
        /// </summary>
        private void CheckDuplicateEntries(FlowGraph graph, List<FlowWarning> warnings)
        {
            var memberNodeMap = new Dictionary<int, List<string>>();

            foreach (var node in graph.Nodes)
            {
                foreach (var contestant in node.Contestants)
                {
                    if (!memberNodeMap.ContainsKey(contestant.MemberId))
                    {
                        memberNodeMap[contestant.MemberId] = new List<string>();
                    }
                    memberNodeMap[contestant.MemberId].Add(node.Title);
                }
            }

            foreach (var kvp in memberNodeMap)
            {
                if (kvp.Value.Count > 1)
                {
                    warnings.Add(new FlowWarning
                    {
                        Message = $"Contestant is in multiple steps: {string.Join(", ", kvp.Value.Distinct())}",
                        Severity = FlowWarningSeverity.Warning
                    });
                }
            }
        }

        private void CheckMissingAdvancement(FlowGraph graph, List<FlowWarning> warnings)
        {
            // Nodes with outgoing edges that are Completed but have 0 advancing entries
            foreach (var node in graph.Nodes)
            {
                // Rescans the whole edge list for each node, so the cost grows with the number of
                // nodes times the number of edges.
                bool hasOutgoingEdges = graph.Edges.Where(e => e.SourceNodeId == node.NodeId).ToList().Any();

                // Requiring EntryCount above 0 keeps completed steps that had no entries from
                // being flagged.
                if (hasOutgoingEdges && node.Status == FlowNodeStatus.Completed && node.AdvancingCount == 0 && node.EntryCount > 0)
                {
                    warnings.Add(new FlowWarning
                    {
                        Message = $"Step '{node.Title}' is completed, but no contestants have advanced to the next step.",
                        Severity = FlowWarningSeverity.Warning,
                        NodeId = node.NodeId
                    });
                }
            }
        }

        private void CheckInvalidFlow(FlowGraph graph, List<FlowWarning> warnings)
        {
            // Edge endpoints are gathered into sets once, so each node check is a lookup. An edge
            // from a node to itself counts as both incoming and outgoing for that node.
            var nodesWithIncoming = new HashSet<string>(graph.Edges.Select(e => e.TargetNodeId));
            var nodesWithOutgoing = new HashSet<string>(graph.Edges.Select(e => e.SourceNodeId));

            foreach (var node in graph.Nodes)
            {
                bool hasOutgoing = nodesWithOutgoing.Contains(node.NodeId);
                bool hasIncoming = nodesWithIncoming.Contains(node.NodeId);

                // A graph with a single node never gets this error, even though that node has no
                // edges.
                if (!hasOutgoing && !hasIncoming && graph.Nodes.Count > 1)
                {
                    // Isolated node (except in a 1-node graph which might just be starting)
                    warnings.Add(new FlowWarning
                    {
                        Message = $"Step '{node.Title}' is isolated and not part of any flow.",
                        Severity = FlowWarningSeverity.Error,
                        NodeId = node.NodeId
                    });
                }
            }
        }


    }
}
