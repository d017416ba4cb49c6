/*
 * Passes each visited edge's bricks to the Cluster the caller assigns to currentCluster, for its
 * anchor bookkeeping.
 */
using ZALVETIA.MRBPhysics;

namespace TelroDex
{
    public class SimulatedGraphEdgeVisitor : IEdgeVisitor<SimulatedBrick>
    {
        public Cluster currentCluster;
        
        void IEdgeVisitor<SimulatedBrick>.VisitEdge(SimulatedBrick nextBrick, SimulatedBrick connectionOwner, SimulatedBrick connectionConnected)
        {
            currentCluster.RegisterAnchorInfo(nextBrick, connectionOwner, connectionConnected);
        }
    }
}
