/*
 * Connects two build-mode brick graph nodes at a stud and keeps an undirected neighbor map between
 * nodes. Each call creates a stud edge through NodesAtStudConnector. It then makes sure each node
 * has a neighbor list in the shared dictionary, and that the list holds the other node once.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BuildBrickNodesAtStudConnector : INodesAtStudConnector<Brick>
    {
        private readonly Pool<BrickGraphStudEdge<Brick>> edgePool;
        private readonly Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes;
        private readonly Pool<List<BrickGraphNode<Brick>>> nodeConnectedNodesPool;
        
        /// <summary>
        /// The edge pool, neighbor dictionary and list pool come from the caller and stay shared
        /// with it; this class only adds to them.
        /// </summary>
        public BuildBrickNodesAtStudConnector(Pool<BrickGraphStudEdge<Brick>> edgePool,
            Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes,
            Pool<List<BrickGraphNode<Brick>>> nodeConnectedNodesPool)
        {
            this.edgePool = edgePool;
            this.connectedNodes = connectedNodes;
            this.nodeConnectedNodesPool = nodeConnectedNodesPool;
        }
        
        void INodesAtStudConnector<Brick>.ConnectNodesAtStud(BrickGraphNode<Brick> upperNode, UnityEngine.Vector2 downStudLocalXZ, UnityEngine.Vector3 downStudWorldPosition, BrickGraphNode<Brick> lowerNode)
        {
            NodesAtStudConnector<Brick>.ConnectNodesAtStud(upperNode, downStudLocalXZ, downStudWorldPosition, lowerNode, edgePool);
            if (!connectedNodes.TryGetValue(upperNode, out var upperNodeConnectedNodes))
            {
                // A node's neighbor list is taken from the list pool on its first connection and
                // stored under that node.
                upperNodeConnectedNodes = Factory.Create(nodeConnectedNodesPool);
                connectedNodes[upperNode] = upperNodeConnectedNodes;
            }
            // AddDistinct keeps one entry per neighbor even though each stud makes a new edge: two
            // studs joining A over B give two edges, but B appears once in A's list.
            upperNodeConnectedNodes.AddDistinct(lowerNode);

            if (!connectedNodes.TryGetValue(lowerNode, out var lowerNodeConnectedNodes))
            {
                lowerNodeConnectedNodes = Factory.Create(nodeConnectedNodesPool);
                connectedNodes[lowerNode] = lowerNodeConnectedNodes;
            }
            // Recorded in both directions, so each node's list names the other.
            lowerNodeConnectedNodes.AddDistinct(upperNode);
        }
    }
}
