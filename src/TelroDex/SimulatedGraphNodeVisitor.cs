/*
 * Adds each visited brick to the Cluster the caller assigns to currentCluster and registers its
 * anchor info with no connection.
 */
using ZALVETIA.MRBPhysics;

namespace TelroDex
{
    public class SimulatedGraphNodeVisitor : INodeVisitor<SimulatedBrick>
    {
        public Cluster currentCluster;
        
        void INodeVisitor<SimulatedBrick>.VisitNode(BrickGraphNode<SimulatedBrick> node)
        {
            var brick = node.brick;
            currentCluster.AddBrickToCluster(brick);
            currentCluster.RegisterAnchorInfo(brick, null, null);
            // A brick with a SimulatedMovingAnchor also has that anchor pointed at this cluster;
            // bricks without one stop here.
            var movingAnchor = brick.GetComponent<SimulatedMovingAnchor>();
            if (movingAnchor == null)
                return;
            movingAnchor.Cluster = currentCluster;
        }
    }
}
