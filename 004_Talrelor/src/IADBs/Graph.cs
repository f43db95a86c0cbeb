/*
 * Declares DeltaMass, the record GlycoDB.DeltaMasses fills, and a small generic directed graph in
 * which each node keeps its own in- and out-edge lists and each edge points back to its two end
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{ 
    /// <summary>
    /// A mass with a fragment type, a loss type and a found flag; a Node can hold one through its
    /// endType property.
    /// </summary>
    class EndType { public double mass; public Fragment.Type type; public Neutral.LossType lossType; public bool bFound; }
    /// <summary>
    /// GlycoDB.DeltaMasses sets only mass and isGlyco; isOrdered defaults to true and iVarMod to
    /// -1.
    /// </summary>
    public class DeltaMass
    {
        public double mass;
        public string rep;
        public bool isMultiAA;
        public bool isGlyco;
        public List<DeltaMass> subDeltas;
        public Neutral.LossType lossType;
        public bool isOrdered = true;
        public bool isNTerm = false;
        public bool isCTerm = false;
        public int iVarMod = -1;
    }

    /// <summary>
    /// The edge lists are exposed as mutable lists and nothing here links them, so connecting two
    /// nodes means adding the edge to the source's OutEdges and the target's InEdges and setting
    /// FromNode and ToNode.
    /// </summary>
    class Node<TNodeData, TEdgeData>
    {
        public TNodeData Data { get; set; }
        List<Edge<TNodeData, TEdgeData>> outEdges = new List<Edge<TNodeData, TEdgeData>>();
        List<Edge<TNodeData, TEdgeData>> inEdges = new List<Edge<TNodeData, TEdgeData>>();
        
        public Node(TNodeData data)
        {
            Data = data;
        }
        /// <summary>
        /// A node with edges on both sides counts as none of start, end or orphan.
        /// </summary>
        public bool IsStartNode
        {
            get
            {
                return (inEdges.Count() == 0 && outEdges.Count() > 0);
            }

        }

        public bool IsEndNode
        {
            get
            {
                return (outEdges.Count == 0 && inEdges.Count > 0);
            }
        }

        public bool IsOrphan
        {
            get
            {
                return (inEdges.Count == 0 && outEdges.Count == 0);
            }
        }


        public bool IsMax { get; set; }
        public bool IsMin { get; set; }
        public bool IsGhost { get; set; }

        public EndType endType { get; set; }

        public Fragment.Type Type { get; set; }
        public Neutral.LossType LossType { get; set; }

        public List<Edge<TNodeData, TEdgeData>> OutEdges { get { return outEdges; } }
        public List<Edge<TNodeData, TEdgeData>> InEdges { get { return inEdges; } }
    }

    class Edge<TNodeData, TEdgeData>
    {
        public TEdgeData Data { get; set; }
        public Edge(TEdgeData data)
        {
            Data = data;
        }
        public Node<TNodeData, TEdgeData> FromNode { get; set; }
        public Node<TNodeData, TEdgeData> ToNode { get; set; }


    }
}
