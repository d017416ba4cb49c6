/*
 * Keeps the build-mode brick graph and its connected components current, and writes each
 * component's anchor flag into its bricks' HasPathToAnchor. CreateGraph rebuilds everything from a
 * brick set: bricks passing the filter are connected, then a traversal groups nodes into
 * components. AddBrick and RemoveBrick update incrementally through the two updaters, which share
 * the connectedNodes neighbor map with the stud connector. Nodes, edges, components and neighbor
 * lists are reused through pools.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public class BuildModeGraph
    {
        private readonly string name;
        private readonly Pool<BrickGraphNode<Brick>> nodePool;
        private readonly Pool<BrickGraphStudEdge<Brick>> edgePool;
        private readonly Pool<ConnectedComponent> connectedComponentPool;
        /// <summary>
        /// Pool of neighbor lists; the stud connector receives it, and RemoveBrick returns a
        /// removed node's list to it.
        /// </summary>
        private readonly Pool<List<BrickGraphNode<Brick>>> nodeConnectedNodesPool;
        private readonly BrickGraph<Brick> brickGraph;
        private readonly List<ConnectedComponent> connectedComponents;
        private readonly HashSet<int> visitedNodes;
        private readonly BuildGraphNodeVisitor buildGraphNodeVisitor;
        private readonly HasPathToAnchorGraphBrickFilter graphBrickFilter;
        /// <summary>
        /// Node to the nodes it touches; this one instance is given to the stud connector and both
        /// updaters, so all of them see the same neighbor map.
        /// </summary>
        private readonly Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes;
        private readonly NodeAddedConnectedComponentUpdater nodeAddedConnectedComponentUpdater;
        private readonly NodeRemovedConnectedComponentUpdater nodeRemovedConnectedComponentUpdater;

        public BuildModeGraph(string name)
        {
            this.name = name;
            nodePool = new Pool<BrickGraphNode<Brick>>();
            edgePool = new Pool<BrickGraphStudEdge<Brick>>();
            connectedComponentPool = new Pool<ConnectedComponent>();
            nodeConnectedNodesPool = new Pool<List<BrickGraphNode<Brick>>>();
            
            connectedNodes = new Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>>();
            nodeAddedConnectedComponentUpdater = new NodeAddedConnectedComponentUpdater(connectedNodes);
            nodeRemovedConnectedComponentUpdater = new NodeRemovedConnectedComponentUpdater(connectedNodes);

            connectedComponents = new List<ConnectedComponent>();
            visitedNodes = new HashSet<int>();
            buildGraphNodeVisitor = new BuildGraphNodeVisitor();
            
            brickGraph = new BrickGraph<Brick>(new BrickGraphNodeFactory<Brick>(nodePool),
                                               new BuildBrickNodesAtStudConnector(edgePool, connectedNodes, nodeConnectedNodesPool), 
                                               nodePool, 
                                               edgePool);
            graphBrickFilter = new HasPathToAnchorGraphBrickFilter();
        }

        public void CreateGraph(IEnumerable<Brick> bricks)
        {
            using (TordeRelProfiling.Profile("BuildModeGraph.CreateGraph"))
            {
                // Clearing first pools the previous nodes, edges and components, so the rebuild
                // can reuse them.
                ClearGraph();
                foreach (Brick brick in bricks)
                {
                    if (graphBrickFilter.IsInGraph(brick))
                    {
                        brickGraph.Connect(brick);
                    }
                }

                CreateConnectedComponents();
            }
        }

        private void ClearGraph()
        {
            brickGraph.Clear();
            AddConnectedComponentsToPool();
            connectedComponents.Clear();
            connectedNodes.Clear();
        }
        
        private void CreateConnectedComponents()
        {
            visitedNodes.Clear();
            foreach (BrickGraphNode<Brick> node in brickGraph.nodes)
            {
                // A node already reached from an earlier start belongs to a component made before.
                if (visitedNodes.Contains(node.brick.GetInstanceID()))
                {
                    continue;
                }

                ConnectedComponent connectedComponent = Factory.Create(connectedComponentPool);
                // ConnectedComponent.Clear only empties nodes, so a pooled component may still
                // carry its old flag; it is reset before the visitor runs.
                connectedComponent.hasPathToAnchor = false;
                // The visitor is pointed at the component to fill before the traversal starts.
                buildGraphNodeVisitor.currentConnectedComponent = connectedComponent;
                BrickGraphTraverser.VisitNodesRecursive(node, visitedNodes, buildGraphNodeVisitor, null);
                
                connectedComponents.Add(connectedComponent);
                SetBrickPredicateInBricks(connectedComponent);
            }
        }
        
        private void AddConnectedComponentsToPool()
        {
            foreach (ConnectedComponent connectedComponent in connectedComponents)
            {
                connectedComponent.Clear();
            }
            // Each component is cleared before pooling; ClearGraph empties the list itself
            // afterwards.
            connectedComponentPool.Add(connectedComponents);
        }
        
        private void SetBrickPredicateInBricks(ConnectedComponent connectedComponent)
        {
            foreach (BrickGraphNode<Brick> node in connectedComponent.nodes)
            {
                // Copies the component's flag into every brick it contains.
                node.brick.HasPathToAnchor = connectedComponent.hasPathToAnchor;
            }
        }

        public void AddBrick(Brick brick)
        {
            using (TordeRelProfiling.Profile("BuildModeGraph.AddBrick"))
            {
                if (!graphBrickFilter.IsInGraph(brick))
                {
                    return;
                }
                
                brickGraph.Connect(brick);
                // The updater reads the new node's neighbors from connectedNodes, so it runs after
                // Connect has handed the brick's stud contacts to the connector.
                nodeAddedConnectedComponentUpdater.AddNode(connectedComponents, connectedComponentPool, brickGraph.GetNode(brick));
            }
        }

        public void RemoveBrick(Brick brick)
        {
            using (TordeRelProfiling.Profile("BuildModeGraph.RemoveBrick"))
            {
                // Bricks without a node, filtered out or never added, are ignored.
                BrickGraphNode<Brick> brickGraphNode = brickGraph.GetNode(brick);
                if (brickGraphNode == null)
                {
                    return;
                }
                
                // Order matters: the updater needs the node's edges and its connectedNodes list to
                // rebuild components, so the node is cleared and pooled only afterwards, and its
                // neighbor list last.
                brickGraph.Remove(brick);
                nodeRemovedConnectedComponentUpdater.RemoveNode(connectedComponents,
                                                                edgePool,
                                                                connectedComponentPool,
                                                                brickGraphNode);
                
                brickGraph.nodes.Remove(brickGraphNode);
                brickGraphNode.Clear();
                nodePool.Add(brickGraphNode);
                
                // The removed node's neighbor list is cleared and pooled, and its dictionary entry
                // dropped.
                if (connectedNodes.TryGetValue(brickGraphNode, out List<BrickGraphNode<Brick>> connectedBrickNodes))
                {
                    connectedBrickNodes.Clear();
                    nodeConnectedNodesPool.Add(connectedBrickNodes);
                    connectedNodes.Remove(brickGraphNode);
                }
            }
        }

        /// <summary>
        /// Goes through GetNode, a linear scan, so cost grows with the number of nodes.
        /// </summary>
        public bool IsInGraph(Brick brick)
        {
            return brickGraph.GetNode(brick) != null;
        }
    }
}
