/*
 * Linear searches over the component list: finding or removing the component that holds a node,
 * and checking a component for an anchor brick.
 */
using System.Collections.Generic;

namespace TelroDex
{
    public static class ConnectedComponentHelper
    {
        /// <summary>
        /// Returns the first component containing the node, or null; each check scans that
        /// component's node list.
        /// </summary>
        public static ConnectedComponent GetConnectedComponent(List<ConnectedComponent> connectedComponents, BrickGraphNode<Brick> node)
        {
            foreach (ConnectedComponent connectedComponent in connectedComponents)
            {
                if (connectedComponent.nodes.Contains(node))
                {
                    return connectedComponent;
                }
            }
            return null;
        }
        
        public static ConnectedComponent RemoveConnectedComponent(List<ConnectedComponent> connectedComponents, BrickGraphNode<Brick> node)
        {
            for (int i = 0; i < connectedComponents.Count; i++)
            {
                ConnectedComponent connectedComponent = connectedComponents[i];
                if (connectedComponent.nodes.Contains(node))
                {
                    // Removes the first match by index and returns it, so the caller can clear and
                    // pool it.
                    connectedComponents.RemoveAt(i);
                    return connectedComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks IsAnchor on the bricks themselves, not HasPathToAnchor; an empty component gives
        /// false.
        /// </summary>
        public static bool HasNodeWithAnchor(ConnectedComponent connectedComponent)
        {
            foreach (BrickGraphNode<Brick> node in connectedComponent.nodes)
            {
                if (node.brick.IsAnchor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
