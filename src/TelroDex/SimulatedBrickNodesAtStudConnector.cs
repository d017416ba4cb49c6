/*
 * Stud connector for simulated bricks that only creates the graph edge from the caller's shared
 * pool, without the neighbor map kept by BuildBrickNodesAtStudConnector.
 */
namespace TelroDex
{
    public class SimulatedBrickNodesAtStudConnector : INodesAtStudConnector<SimulatedBrick>
    {
        private readonly Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool;

        public SimulatedBrickNodesAtStudConnector(
            Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool)
        {
            this.edgePool = edgePool;
        }
        
        void INodesAtStudConnector<SimulatedBrick>.ConnectNodesAtStud(BrickGraphNode<SimulatedBrick> upperNode, UnityEngine.Vector2 downStudLocalXZ, UnityEngine.Vector3 downStudWorldPosition, BrickGraphNode<SimulatedBrick> lowerNode)
        {
            NodesAtStudConnector<SimulatedBrick>.ConnectNodesAtStud(upperNode, downStudLocalXZ, downStudWorldPosition, lowerNode, edgePool);
        }
    }
}
