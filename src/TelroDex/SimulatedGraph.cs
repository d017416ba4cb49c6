/*
 * Rebuilds the brick graph from a list of simulated bricks and turns its stud edges into
 * BrickConnection objects. CreateGraph clears the graph, passes each brick to Connect, and then
 * builds the connections. Each node's down edges are grouped by the brick below, so there is one
 * connection per touching pair, holding all of that pair's contact studs.
 */
using System.Collections.Generic;
using ZALVETIA.MRBPhysics;

namespace TelroDex
{
    public class SimulatedGraph
    {
        private readonly BrickGraph<SimulatedBrick> brickGraph;

        public SimulatedGraph(BrickGraph<SimulatedBrick> brickGraph)
        {
            this.brickGraph = brickGraph;
        }

        public void CreateGraph(List<SimulatedBrick> simulatedBricks)
        {
            using (TordeRelProfiling.Profile("SimulationGraph.CreateGraph"))
            {
                brickGraph.Clear();
                foreach (var brick in simulatedBricks)
                    brickGraph.Connect(brick);

                CreateSimulatedBrickConnections();
            }
        }
        
        private void CreateSimulatedBrickConnections()
        {
            // Connection lists and area are reset first, so a rebuild does not keep connections
            // from an earlier graph.
            foreach (var node in brickGraph.nodes)
            {
                var brick = node.brick;
                brick.connectionsDown.Clear();
                brick.connectionsUp.Clear();
                brick.totalConnectionArea = 0f;
            }

            var bricksBelow = new Dictionary<int, BrickConnectionHelper>();
            var createdConnections = new List<BrickConnection>();
            foreach (var node in brickGraph.nodes)
            {
                // Both collections are reused per node and hold only the current node's bricks
                // below.
                bricksBelow.Clear();
                createdConnections.Clear();

                foreach (var edge in node.downEdges)
                {
                    var brick = edge.upperNode.brick;
                    var bottomNeighborBrick = edge.lowerNode.brick;
                    // Edges are grouped by the lower brick's id. The first edge to a brick creates
                    // the connection and a helper with an upward area normal, and registers the
                    // connection on both bricks. For node A with two edges onto B and one onto C,
                    // two connections result, and B's helper holds two points.
                    if (!bricksBelow.TryGetValue(bottomNeighborBrick.brickId, out var connectionHelper))
                    {
                        connectionHelper = new BrickConnectionHelper() { AreaNormal = UnityEngine.Vector3.up };
                        var connection = new BrickConnection(brick, bottomNeighborBrick);
                        createdConnections.Add(connection);

                        brick.connectionsDown.Add(connection);
                        bottomNeighborBrick.connectionsUp.Add(connection);
                    }

                    connectionHelper.AddWorldPoint(edge.worldPosition, edge.localXZ);

                    // Writing the helper back stores a newly made one and keeps the entry current
                    // even if the helper is a value type.
                    bricksBelow[bottomNeighborBrick.brickId] = connectionHelper;
                }

                // Connections are finalized only after all of the node's edges are added, so each
                // one gets its full set of points.
                foreach (var createdConnection in createdConnections)
                    createdConnection.FinalizeConnection(bricksBelow[createdConnection.ConnectedBrick.brickId]);
            }
        }
    }
}
