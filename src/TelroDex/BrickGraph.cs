/*
 * Builds a stud-contact graph of bricks: each connected brick gets one node, and its up studs and
 * down tubes are mapped into its construction spot's frame, aligned to grid cells and registered
 * in two dictionaries. When a stud cell and a tube cell coincide, the two nodes are passed to
 * INodesAtStudConnector.ConnectNodesAtStud. The brick-to-spot matrix saved by Connect is reused by
 * Remove, so the same cell keys are removed even after the brick has moved. Clear returns nodes
 * and edges to their pools, while Remove only drops cell entries and leaves node removal to the
 * caller.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    public class BrickGraph<T> where T : Brick_Base
    {
        public readonly List<BrickGraphNode<T>> nodes;
        private readonly BrickGraphNodeFactory<T> brickGraphNodeFactory;
        private readonly INodesAtStudConnector<T> nodesAtStudConnector;
        private readonly Pool<BrickGraphNode<T>> nodePool;
        private readonly Pool<BrickGraphStudEdge<T>> edgePool;
        /// <summary>
        /// Grid cell to the node whose up stud occupies it; a later brick with a stud in the same
        /// cell replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<Vector3Int, BrickGraphNode<T>> positionStudNodes;
        private readonly Dictionary<Vector3Int, BrickGraphNode<T>> positionTubeNodes;
        /// <summary>
        /// Matrix from each brick's local space to its construction spot's local space, as captured
        /// at that brick's last Connect.
        /// </summary>
        private readonly Dictionary<Brick_Base, Matrix4x4> previousBrickToConstructionSpots;

        public BrickGraph(BrickGraphNodeFactory<T> brickGraphNodeFactory, 
                          INodesAtStudConnector<T> nodesAtStudConnector,
                          Pool<BrickGraphNode<T>> nodePool,
                          Pool<BrickGraphStudEdge<T>> edgePool)
        {
            nodes = new List<BrickGraphNode<T>>();
            this.brickGraphNodeFactory = brickGraphNodeFactory;
            this.nodesAtStudConnector = nodesAtStudConnector;
            this.nodePool = nodePool;
            this.edgePool = edgePool;
            positionStudNodes = new Dictionary<Vector3Int, BrickGraphNode<T>>();
            positionTubeNodes = new Dictionary<Vector3Int, BrickGraphNode<T>>();
            previousBrickToConstructionSpots = new Dictionary<Brick_Base, Matrix4x4>();
        }

        public void Clear()
        {
            // Only downEdges are pooled: the removal code shows each edge listed in one node's
            // downEdges and another's upEdges, so this adds every edge once. It must come before
            // node.Clear, which empties the list.
            foreach (BrickGraphNode<T> node in nodes)
            {
                edgePool.Add(node.downEdges);
                node.Clear();
                nodePool.Add(node);
            }
            nodes.Clear();
            positionStudNodes.Clear();
            positionTubeNodes.Clear();
            previousBrickToConstructionSpots.Clear();
        }

        /// <summary>
        /// Linear scan over nodes; returns null when the brick has no node.
        /// </summary>
        public BrickGraphNode<T> GetNode(T brick)
        {
            foreach (BrickGraphNode<T> node in nodes)
            {
                if (node.brick == brick)
                {
                    return node;
                }
            }
            return null;
        }

        public void Connect(T brick)
        {
            using (TordeRelProfiling.Profile("BrickGraph.Connect"))
            {
                // The spot's worldToLocal times the brick's localToWorld maps brick-local points
                // into spot-local space, independent of where the spot sits in the world.
                var previousBrickToConstructionSpot = brick.ConstructionSpot.transform.worldToLocalMatrix * brick.transform.localToWorldMatrix;
                previousBrickToConstructionSpots[brick] = previousBrickToConstructionSpot;
                var node = GetOrCreateNode(brick);
                foreach (Vector3Int studPosition in brick.BrickConfiguration.UpStuds.studs)
                {
                    // The aligned cell is the dictionary key, so a stud and a tube only meet when
                    // both align to the same Vector3Int.
                    var position = LegoGrid.AlignWithGrid(previousBrickToConstructionSpot.MultiplyPoint3x4(studPosition));
                    positionStudNodes[position] = node;
                    // A stud meets tubes already registered at this cell, i.e. from bricks
                    // connected earlier; tubes connected later find this stud through
                    // CreateConnectionToStudNodes.
                    CreateConnectionToTubeNodes(position, studPosition, node);
                }

                foreach (Vector3Int tubePosition in brick.BrickConfiguration.DownStuds.studs)
                {
                    var position = LegoGrid.AlignWithGrid(previousBrickToConstructionSpot.MultiplyPoint3x4(tubePosition));
                    positionTubeNodes[position] = node;
                    CreateConnectionToStudNodes(position, tubePosition, node);
                }
            }
        }

        private void CreateConnectionToTubeNodes(Vector3Int position,
                                                 Vector3Int stud,
                                                 BrickGraphNode<T> studNode)
        {
            foreach (BrickGraphNode<T> tubeNode in TubeNode(position))
            {
                // No contact is requested between two anchor bricks.
                if (studNode.brick.IsAnchor && tubeNode.brick.IsAnchor)
                {
                    continue;
                }
                Vector3 worldPosition = studNode.brick.transform.TransformPoint(stud);
                // The stud's world point is converted into the tube brick's local space because
                // the edge's XZ is stored relative to the upper, tube-owning node.
                nodesAtStudConnector.ConnectNodesAtStud(tubeNode,
                                                        tubeNode.brick.transform.InverseTransformPoint(worldPosition).XZ(),
                                                        worldPosition,
                                                        studNode);
            }
        }

        private void CreateConnectionToStudNodes(Vector3Int position,
                                                 Vector3Int tube,
                                                 BrickGraphNode<T> tubeNode)
        {
            foreach (BrickGraphNode<T> studNode in StudNode(position))
            {
                if (tubeNode.brick.IsAnchor && studNode.brick.IsAnchor)
                {
                    continue;
                }
                // The tube is already in the tube brick's local frame, so its XZ is passed as is,
                // and the world point comes from the same brick's transform.
                nodesAtStudConnector.ConnectNodesAtStud(tubeNode,
                                                        tube.XZ(),
                                                        tubeNode.brick.transform.TransformPoint(tube),
                                                        studNode);
            }
        }

        /// <summary>
        /// Precondition: the brick was connected, otherwise the dictionary indexer throws
        /// KeyNotFoundException. The node and its edges stay in nodes until the caller removes
        /// them.
        /// </summary>
        public void Remove(T brick)
        {
            using (TordeRelProfiling.Profile("BrickGraph.Remove"))
            {
                var  previousBrickToConstructionSpot = previousBrickToConstructionSpots[brick];
                previousBrickToConstructionSpots.Remove(brick);

                foreach (Vector3Int studPosition in brick.BrickConfiguration.UpStuds.studs)
                {
                    // Keys are recomputed with the saved matrix rather than the current transform,
                    // so they match what Connect wrote.
                    positionStudNodes.Remove(LegoGrid.AlignWithGrid(previousBrickToConstructionSpot.MultiplyPoint3x4(studPosition)));
                }
                foreach (Vector3Int tubePosition in brick.BrickConfiguration.DownStuds.studs)
                {
                    positionTubeNodes.Remove(LegoGrid.AlignWithGrid(previousBrickToConstructionSpot.MultiplyPoint3x4(tubePosition)));
                }
            }
        }

        /// <summary>
        /// Wraps the node registered at the cell, or null when none is, in a NodeEnumerator for the
        /// loops above.
        /// </summary>
        private BrickConnections.NodeEnumerator<T> TubeNode(Vector3Int position)
        {
            if (positionTubeNodes.TryGetValue(position, out BrickGraphNode<T> node))
            {
                return new BrickConnections.NodeEnumerator<T>(node);
            }
            return new BrickConnections.NodeEnumerator<T>(null);
        }

        private BrickConnections.NodeEnumerator<T> StudNode(Vector3Int position)
        {
            if (positionStudNodes.TryGetValue(position, out BrickGraphNode<T> node))
            {
                return new BrickConnections.NodeEnumerator<T>(node);
            }
            return new BrickConnections.NodeEnumerator<T>(null);
        }

        /// <summary>
        /// A brick connected again keeps its existing node, so there is one node per brick; new
        /// nodes come from the factory and may be pooled instances.
        /// </summary>
        private BrickGraphNode<T> GetOrCreateNode(T brick)
        {
            foreach (BrickGraphNode<T> node in nodes)
            {
                if (node.brick == brick)
                {
                    return node;
                }
            }
            BrickGraphNode<T> newNode = brickGraphNodeFactory.Create(brick);
            nodes.Add(newNode);
            return newNode;
        }
    }
}
