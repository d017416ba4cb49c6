/*
 * Updates connected components when a node leaves the graph. The node's edges are detached from
 * its neighbors and pooled, its old component is dropped and pooled, and new components are built
 * by depth-first search over connectedNodes from each former neighbor, so a component the removal
 * split apart becomes several. Each new component's anchor flag is recomputed from its bricks and
 * written to them.
 */
using System.Collections.Generic;

namespace TelroDex
{
    public class NodeRemovedConnectedComponentUpdater
    {
        private readonly Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes;
        /// <summary>
        /// Instance IDs of bricks already placed in a new component during one removal; cleared
        /// before each search.
        /// </summary>
        private readonly HashSet<int> visitedNodes = new HashSet<int>();

        public NodeRemovedConnectedComponentUpdater(Dictionary<BrickGraphNode<Brick>, List<BrickGraphNode<Brick>>> connectedNodes)
        {
            this.connectedNodes = connectedNodes;
        }
        
        public void RemoveNode(List<ConnectedComponent> connectedComponents, 
                               Pool<BrickGraphStudEdge<Brick>> edgesPool, 
                               Pool<ConnectedComponent> connectedComponentsPool, 
                               BrickGraphNode<Brick> node)
        {
            Brick brick = node.brick;
            // The removed brick now stands alone, so its flag falls back to its own anchor state.
            brick.HasPathToAnchor = brick.IsAnchor;
            if (!connectedNodes.TryGetValue(node, out List<BrickGraphNode<Brick>> nodes) || nodes.Count == 0)
            {
                RemoveNotConnectedNode(connectedComponents, connectedComponentsPool, node);
                return;
            }

            RemoveConnectedNode(connectedComponents, edgesPool, connectedComponentsPool, node);
        }

        private void RemoveNotConnectedNode(List<ConnectedComponent> connectedComponents,
                                            Pool<ConnectedComponent> connectedComponentsPool,
                                            BrickGraphNode<Brick> node)
        {
            // An unconnected node was the only member of its component, so the whole component is
            // discarded.
            ConnectedComponent connectedComponent = ConnectedComponentHelper.RemoveConnectedComponent(connectedComponents, node);
            connectedComponent.Clear();
            connectedComponentsPool.Add(connectedComponent);
        }
        
        private void RemoveConnectedNode(List<ConnectedComponent> connectedComponents, 
                                         Pool<BrickGraphStudEdge<Brick>> edgesPool,
                                         Pool<ConnectedComponent> connectedComponentsPool,
                                         BrickGraphNode<Brick> node)
        {
            // Must come first: it takes this node out of its neighbors' lists, so the searches
            // below cannot walk back through it.
            BreakEdgesAndRemoveNodeFromOtherConnectedNodes(edgesPool, node);
            
            ConnectedComponent connectedComponent = ConnectedComponentHelper.RemoveConnectedComponent(connectedComponents, node);
            connectedComponent.Clear();
            connectedComponentsPool.Add(connectedComponent);

            visitedNodes.Clear();
            // Seeds the search with this node's own list, which still holds its neighbors because
            // only their lists were edited. Example: A–N–B with no other link gives {A} and {B};
            // if A and B also touch, B is reached from A and one component {A, B} results.
            FindConnectedComponents(connectedComponents, connectedComponentsPool, node);
        }

        private void FindConnectedComponents(List<ConnectedComponent> connectedComponents,
                                             Pool<ConnectedComponent> connectedComponentsPool,
                                             BrickGraphNode<Brick> node)
        {
            if (!connectedNodes.TryGetValue(node, out List<BrickGraphNode<Brick>> nodes))
            {
                return;
            }

            foreach (BrickGraphNode<Brick> connectedNode in nodes)
            {
                if (visitedNodes.Contains(connectedNode.brick.GetInstanceID()))
                {
                    continue;
                }
                
                ConnectedComponent connectedComponent = Factory.Create(connectedComponentsPool);
                CollectConnectedComponentNodesRecursive(connectedComponent, connectedNode, visitedNodes);
                connectedComponents.Add(connectedComponent);
                // Recomputed from IsAnchor on the members, since the old flag may have come from a
                // part that is now separate or from the removed node.
                connectedComponent.hasPathToAnchor = ConnectedComponentHelper.HasNodeWithAnchor(connectedComponent);
                foreach (BrickGraphNode<Brick> connectedComponentNode in connectedComponent.nodes)
                {
                    connectedComponentNode.brick.HasPathToAnchor = connectedComponent.hasPathToAnchor;
                }
            }
        }

        private void CollectConnectedComponentNodesRecursive(ConnectedComponent connectedComponent,
                                                             BrickGraphNode<Brick> node,
                                                             HashSet<int> visitedNodes)
        {
            // Marking before recursing stops cycles in the neighbor map from being followed again;
            // recursion depth can reach the component's size.
            visitedNodes.Add(node.brick.GetInstanceID());
            connectedComponent.nodes.Add(node);
            
            if (!connectedNodes.TryGetValue(node, out List<BrickGraphNode<Brick>> nodes))
            {
                return;
            }

            foreach (BrickGraphNode<Brick> connectedNode in nodes)
            {
                if (!visitedNodes.Contains(connectedNode.brick.GetInstanceID()))
                {
                    CollectConnectedComponentNodesRecursive(connectedComponent, connectedNode, visitedNodes);
                }
            }
        }
        
        private void BreakEdgesAndRemoveNodeFromOtherConnectedNodes(Pool<BrickGraphStudEdge<Brick>> edgesPool, BrickGraphNode<Brick> node)
        {
            foreach (BrickGraphStudEdge<Brick> edge in node.downEdges)
            {
                BrickGraphNode<Brick> connectedNode = edge.lowerNode;
                // Each down edge is also in the lower node's upEdges, so it is removed there too.
                connectedNode.upEdges.Remove(edge);
                if (connectedNodes.TryGetValue(connectedNode, out List<BrickGraphNode<Brick>> nodes))
                {
                    nodes.Remove(node);
                }
            }
            // Pool.Add copies the elements, so clearing the list afterwards leaves the pooled
            // edges intact; the reverse order would pool nothing.
            edgesPool.Add(node.downEdges);
            node.downEdges.Clear();
            
            foreach (BrickGraphStudEdge<Brick> edge in node.upEdges)
            {
                BrickGraphNode<Brick> connectedNode = edge.upperNode;
                connectedNode.downEdges.Remove(edge);
                if (connectedNodes.TryGetValue(connectedNode, out List<BrickGraphNode<Brick>> nodes))
                {
                    nodes.Remove(node);
                }
            }
            edgesPool.Add(node.upEdges);
            node.upEdges.Clear();
        }
    }
}
