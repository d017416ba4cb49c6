/*
 * Adds each visited node to the component the caller assigns to currentConnectedComponent, and
 * marks that component as reaching an anchor when any visited brick is an anchor.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class BuildGraphNodeVisitor : INodeVisitor<Brick>
    {
        public ConnectedComponent currentConnectedComponent;
        
        void INodeVisitor<Brick>.VisitNode(BrickGraphNode<Brick> node)
        {
            currentConnectedComponent.nodes.Add(node);
            if (node.brick.IsAnchor)
                currentConnectedComponent.hasPathToAnchor = true;
        }
    }
}
