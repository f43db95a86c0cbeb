/*
 * Holds a generic directed graph as two flat lists, one of nodes and one of edges, while each node
 * also keeps its own incoming and outgoing edge lists. AddEdge and RemoveEdge change the
 * graph-wide edge list and both endpoint lists together so they stay in step. HasPath runs a
 * recursive depth-first search that follows only edges accepted by the predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Basic graph structure.
    /// </summary>
    class Graph<TNodeData, TEdgeData>
    {
        private List<Node<TNodeData, TEdgeData>> nodes = new List<Node<TNodeData, TEdgeData>>();
        public List<Node<TNodeData, TEdgeData>> Nodes { get { return nodes; } }

        private List<Edge<TNodeData, TEdgeData>> edges = new List<Edge<TNodeData, TEdgeData>>();
        public List<Edge<TNodeData, TEdgeData>> Edges { get { return edges; } }

        public bool HasPath(Node<TNodeData, TEdgeData> fromNode, Node<TNodeData, TEdgeData> toNode, Func<Edge<TNodeData, TEdgeData>, bool> predicate)
        {
            // Each public call starts with an empty visited set, so separate queries do not affect
            // each other.
            return HasPath(fromNode, toNode, predicate, new HashSet<Node<TNodeData, TEdgeData>>());
        }

        private bool HasPath(Node<TNodeData, TEdgeData> fromNode, Node<TNodeData, TEdgeData> toNode, Func<Edge<TNodeData, TEdgeData>, bool> predicate, HashSet<Node<TNodeData, TEdgeData>> visited)
        {
            // Marking a node before exploring it stops cycles from looping forever. Asking for a
            // path from a node to itself is true only if an accepted cycle leads back, for example
            // a to b and then b back to a.
            if (!visited.Add(fromNode))
                return false;
            foreach (var edge in fromNode.OutEdges)
            {
                if (predicate(edge))
                {
                    // The target is checked before recursing, so reaching it counts even if it was
                    // already marked as visited.
                    if (edge.ToNode == toNode)
                        return true;
                    // Each node is explored once; very deep chains can still overflow the
                    // stack.
                    if (HasPath(edge.ToNode, toNode, predicate, visited))
                        return true;
                }
            }
            return false;
        }

        public void Add(TNodeData nodeData)
        {
            // Each call creates a new node, so adding equal data twice gives two distinct nodes.
            nodes.Add(new Node<TNodeData, TEdgeData>(nodeData));
        }

        public void AddRange(IEnumerable<TNodeData> nodeDatas)
        {
            foreach (var nodeData in nodeDatas)
                this.nodes.Add(new Node<TNodeData, TEdgeData>(nodeData));
        }

        public void AddEdge(Node<TNodeData, TEdgeData> fromNode, Node<TNodeData, TEdgeData> toNode, TEdgeData edgeData)
        {
            // An edge must appear in all three lists. RemoveEdge relies on this and removes it
            // from the same three.
            var edge = new Edge<TNodeData, TEdgeData>(edgeData) { FromNode = fromNode, ToNode = toNode };
            edges.Add(edge);
            fromNode.OutEdges.Add(edge);
            toNode.InEdges.Add(edge);
        }

        public void RemoveEdge(Edge<TNodeData, TEdgeData> edge)
        {
            edges.Remove(edge);
            edge.FromNode.OutEdges.Remove(edge);
            edge.ToNode.InEdges.Remove(edge);
        }

        /// <summary>
        /// Nodes without input edges.
        /// </summary>
        public List<Node<TNodeData, TEdgeData>> StartNodes { get { return Nodes.Where(node => node.IsStartNode).ToList(); } }

        /// <summary>
        /// Nodes without output edges.
        /// Sink nodes.
        /// </summary>
        public List<Node<TNodeData, TEdgeData>> EndNodes { get { return Nodes.Where(node => node.IsEndNode).ToList(); } }

        /// <summary>
        /// Nodes without input or output edges.
        /// </summary>
        public List<Node<TNodeData, TEdgeData>> OrphanNodes { get { return Nodes.Where(node => node.IsOrphan).ToList(); } }

    }

}
