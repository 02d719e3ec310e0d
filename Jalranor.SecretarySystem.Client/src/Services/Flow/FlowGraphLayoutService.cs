using Jalranor.SecretarySystem.Client.Models.Flow;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    /// <summary>
    /// Places nodes on a left-to-right grid. The column is the breadth-first distance from the
    /// start, and the row is the order within that column. Edges are then routed as three-segment
    /// orthogonal paths between the placed nodes.
    /// </summary>
    public class FlowGraphLayoutService : IFlowGraphLayoutService
    {
        private const double ColumnWidth = 500;
        private const double RowHeight = 250;
        private const double MarginX = 100;
        private const double MarginY = 100;

        public void LayoutGraph(FlowGraph graph)
        {
            if (graph == null || !graph.Nodes.Any()) return;

            // 1. Assign Levels (Columns) based on Topology
            var startNode = graph.Nodes.FirstOrDefault(n => n.IsSelected);
            var levels = new Dictionary<string, int>();
            var queue = new Queue<(string id, int level)>();

            // Build adjacency list for efficient traversal
            var adj = graph.Edges.ToLookup(e => e.SourceNodeId, e => e.TargetNodeId);
            var targets = new HashSet<string>(graph.Edges.Where(e => e.SourceNodeId != e.TargetNodeId).Select(e => e.TargetNodeId));

            // With a selected node, only what is reachable from it gets a column. Everything else
            // falls to the 99 bucket and is hidden.
            if (startNode != null)
            {
                queue.Enqueue((startNode.NodeId, 0));
            }
            else
            {
                // Find nodes with no incoming edges from other nodes
                foreach (var node in graph.Nodes.Where(n => !targets.Contains(n.NodeId)).ToList())
                {
                    queue.Enqueue((node.NodeId, 0));
                }

                // A graph made only of cycles has no such node, so start from the first node.
                if (queue.Count == 0)
                {
                    queue.Enqueue((graph.Nodes.First().NodeId, 0));
                }
            }

            while (queue.Count > 0)
            {
                var (id, level) = queue.Dequeue();
                
                // The first visit fixes a node's level, so cycles terminate and a node reachable
                // by several paths keeps its shortest distance.
                if (!levels.ContainsKey(id))
                {
                    levels[id] = level;
                    
                    foreach (var neighborId in adj[id])
                    {
                        // Self-loops are skipped so that a node never sits one column to the right
                        // of itself.
                        if (neighborId != id)
                        {
                            queue.Enqueue((neighborId, level + 1));
                        }
                    }
                }
            }

            // Handling disconnected nodes
            foreach (var node in graph.Nodes)
            {
                if (!levels.ContainsKey(node.NodeId))
                {
                    // 99 is a sentinel for "not reached". A real graph deeper than 98 steps would
                    // collide with it and its nodes would be hidden too.
                    levels[node.NodeId] = 99;
                }
            }

            // 2. Assign X and Y Positions within Levels
            var rowsPerLevel = new Dictionary<int, int>();
            
            // Sort nodes for consistent row ordering within levels (by performance, slack first, then title)
            var sortedNodes = graph.Nodes.OrderBy(n => levels[n.NodeId]).ThenBy(n => n.PerformanceNumber).ThenBy(n => n.Title.IndexOf("Slack", StringComparison.OrdinalIgnoreCase) >= 0 ? 0 : 1).ThenBy(n => n.Title).ToList();

            foreach (var node in sortedNodes)
            {
                int lvl = levels[node.NodeId];
                if (lvl == 99) 
                {
                    // Move unreachable nodes out of view
                    node.X = -1000;
                    node.Y = -1000;
                    continue;
                }

                // Rows restart at 0 in every column. For example, the third node in level 2 lands
                // at X = 100 + 2*500 = 1100 and Y = 100 + 2*250 = 600.
                if (!rowsPerLevel.TryGetValue(lvl, out int row)) row = 0;

                node.X = MarginX + (lvl * ColumnWidth);
                node.Y = MarginY + (row * RowHeight);

                rowsPerLevel[lvl] = row + 1;
            }

            // 3. Route Edges between connected nodes
            var dict = graph.Nodes.ToDictionary(n => n.NodeId);
            foreach (var edge in graph.Edges)
            {
                // Edges whose endpoints are not both in the node list keep their previous
                // coordinates and path.
                if (dict.TryGetValue(edge.SourceNodeId, out var src) && dict.TryGetValue(edge.TargetNodeId, out var tgt))
                {
                    // Anchor to the middle of the nodes
                    edge.StartX = src.X + 320; // NODE_WIDTH
                    edge.StartY = src.Y + 40;  // Center of 80px node
                    edge.EndX = tgt.X;
                    edge.EndY = tgt.Y + 40;

                    // Calculate "routed" orthogonal path
                    // We go Right from source, then Vertical to target y, then Right to target.
                    double midX = edge.StartX + (edge.EndX - edge.StartX) / 2;
                    
                    // SVG Path command: M (start) L (mid1) L (mid2) L (end)
                    edge.PathData = string.Format("M {0},{1} L {2},{3} L {4},{5} L {6},{7}", 
                        edge.StartX, edge.StartY, 
                        midX, edge.StartY, 
                        midX, edge.EndY, 
                        edge.EndX, edge.EndY);
                }
            }
        }
    }
}
