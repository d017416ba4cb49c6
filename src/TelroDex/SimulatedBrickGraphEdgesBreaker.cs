/*
 * Removes every stud edge between two simulated bricks, in both directions. Each edge sits in the
 * upper node's downEdges and in the lower node's upEdges. It goes back to the pool only when
 * removed from a downEdges list, so each edge is returned once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public static class SimulatedBrickGraphEdgesBreaker
    {
        public static void BreakEdges(BrickGraph<SimulatedBrick> graph, SimulatedBrick a, SimulatedBrick b, Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool)
        {
            var nodeA = graph.GetNode(a);
            var nodeB = graph.GetNode(b);
            BreakEdges(nodeA, nodeB, edgePool);
        }
        
        /// <summary>
        /// The first pair clears edges with a above b, and the second pair clears edges with b
        /// above a.
        /// </summary>
        private static void BreakEdges(BrickGraphNode<SimulatedBrick> a, BrickGraphNode<SimulatedBrick> b, Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool)
        {
            BreakDownEdges(a, b, edgePool);
            BreakUpEdges(a, b);

            BreakDownEdges(b, a, edgePool);
            BreakUpEdges(b, a);
        }
        
        private static void BreakUpEdges(BrickGraphNode<SimulatedBrick> node, BrickGraphNode<SimulatedBrick> otherNode)
        {
            List<BrickGraphStudEdge<SimulatedBrick>> upEdges = node.upEdges;
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = upEdges.Count - 1; i >= 0; i--)
            {
                if (upEdges[i].upperNode == otherNode)
                {
                    // Not returned to the pool here; the same edge is pooled when the upper node's
                    // downEdges are cleared.
                    upEdges.RemoveAt(i);
                }
            }
        }

        private static void BreakDownEdges(BrickGraphNode<SimulatedBrick> node, BrickGraphNode<SimulatedBrick> otherNode, Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool)
        {
            List<BrickGraphStudEdge<SimulatedBrick>> downEdges = node.downEdges;
            for (int i = downEdges.Count - 1; i >= 0; i--)
            {
                BrickGraphStudEdge<SimulatedBrick> downEdge = downEdges[i];
                if (downEdge.lowerNode == otherNode)
                {
                    downEdges.RemoveAt(i);
                    // Pooled only after removal, so no list still holds an edge that is in the
                    // pool.
                    edgePool.Add(downEdge);
                }
            }
        }
    }
}
