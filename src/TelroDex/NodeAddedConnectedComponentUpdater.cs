/*
 * Updates connected components when one node joins the graph. A node with no neighbors gets a
 * component of its own; otherwise it joins its first neighbor's component, the other components
 * its neighbors belong to are merged into that one and pooled, and the merged anchor flag is
 * written to every brick. Neighbor lists come from the shared connectedNodes dictionary.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class NodeAddedConnectedComponentUpdater
    {
        private readonly Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes;
        /// <summary>
        /// Scratch list reused across calls and cleared at the start of each AddConnectedNode.
        /// </summary>
        private readonly List<ConnectedComponent> otherConnectedComponents = new List<ConnectedComponent>();

        public NodeAddedConnectedComponentUpdater(Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes)
        {
            this.connectedNodes = connectedNodes;
        }

        public void AddNode(List<ConnectedComponent> connectedComponents, Pool<ConnectedComponent> connectedComponentsPool, BrickGraphNode<Brick> node)
        {
            // A missing entry and an empty list both mean the node touches nothing.
            if (!connectedNodes.TryGetValue(node, out List<BrickGraphNode<Brick>> nodes) || nodes.Count == 0)
            {
                AddNotConnectedNode(connectedComponents, connectedComponentsPool, node);
                return;
            }
            
            AddConnectedNode(connectedComponents, connectedComponentsPool, node);
        }

        private void AddNotConnectedNode(List<ConnectedComponent> connectedComponents, Pool<ConnectedComponent> connectedComponentsPool, BrickGraphNode<Brick> node)
        {
            ConnectedComponent connectedComponent = Factory.Create(connectedComponentsPool);
            connectedComponent.nodes.Add(node);
            // A lone node reaches an anchor only if it is one.
            connectedComponent.hasPathToAnchor = node.brick.IsAnchor;
            connectedComponents.Add(connectedComponent);
            node.brick.HasPathToAnchor = connectedComponent.hasPathToAnchor;
        }

        private void AddConnectedNode(List<ConnectedComponent> connectedComponents, Pool<ConnectedComponent> connectedComponentsPool, BrickGraphNode<Brick> node)
        {
            otherConnectedComponents.Clear();
            AnalyzeConnectedComponents(node, connectedComponents, out ConnectedComponent firstConnectedComponent, otherConnectedComponents);
            
            // Happens when the first neighbor is in no component; the new node is then added to
            // none.
            if (firstConnectedComponent == null)
            {
                CSDebug.LogError($"Could not find first connected component! Node: {node}");
                return;
            }
            
            firstConnectedComponent.nodes.Add(node);
            // With a single component the flag can only change through the new node, so OR-ing in
            // its anchor state is enough; other components add theirs when they are merged.
            firstConnectedComponent.hasPathToAnchor |= node.brick.IsAnchor;
            // Without a merge only the first component's flag can have changed, so only its bricks
            // are updated.
            if (otherConnectedComponents.Count == 0)
            {
                foreach (BrickGraphNode<Brick> innerNode in firstConnectedComponent.nodes)
                {
                    innerNode.brick.HasPathToAnchor = firstConnectedComponent.hasPathToAnchor;
                }
                return;
            }
            
            // Example: N touches A in component X (no anchor) and B in Y (has an anchor); N joins
            // X, Y's nodes and its true flag are merged into X, and every brick in X is set to
            // true.
            UpdateMultipleConnectedComponents(connectedComponents, firstConnectedComponent, connectedComponentsPool);
        }

        private void UpdateMultipleConnectedComponents(List<ConnectedComponent> connectedComponents, 
                                                       ConnectedComponent firstConnectedComponent, 
                                                       Pool<ConnectedComponent> connectedComponentsPool)
        {
            foreach (ConnectedComponent otherConnectedComponent in otherConnectedComponents)
            {
                // Flags are OR-ed, so the merged component has a path if any part had one.
                firstConnectedComponent.hasPathToAnchor |= otherConnectedComponent.hasPathToAnchor;
                firstConnectedComponent.nodes.AddRange(otherConnectedComponent.nodes);
                // Merged components leave the list and go back to the pool empty.
                connectedComponents.Remove(otherConnectedComponent);
                otherConnectedComponent.Clear();
                connectedComponentsPool.Add(otherConnectedComponent);
            }

            foreach (BrickGraphNode<Brick> node in firstConnectedComponent.nodes)
            {
                node.brick.HasPathToAnchor = firstConnectedComponent.hasPathToAnchor;
            }
        }

        private void AnalyzeConnectedComponents(BrickGraphNode<Brick> node, 
                                                List<ConnectedComponent> connectedComponents, 
                                                out ConnectedComponent firstConnectedComponent, 
                                                List<ConnectedComponent> otherConnectedComponents)
        {
            List<BrickGraphNode<Brick>> connectedNodes = this.connectedNodes[node];
            BrickGraphNode<Brick> firstConnectedNode = connectedNodes[0];
            // The first neighbor's component is the merge target; components of the other
            // neighbors that differ from it are collected in otherConnectedComponents.
            firstConnectedComponent = ConnectedComponentHelper.GetConnectedComponent(connectedComponents, firstConnectedNode);
            if (firstConnectedComponent == null)
            {
                return;
            }

            for (int i = 1; i < connectedNodes.Count; i++)
            {
                ConnectedComponent connectedComponent = ConnectedComponentHelper.GetConnectedComponent(connectedComponents, connectedNodes[i]);
                if (connectedComponent != firstConnectedComponent)
                {
                    otherConnectedComponents.AddDistinct(connectedComponent);
                }
            }
        }
    }
}
