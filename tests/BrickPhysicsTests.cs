/*
 * Checks stud-connected brick physics from start to end. Two 2x2 bricks, an anchor and a brick
 * resting on it, are built from a hand-made configuration, linked into a stud graph and grouped
 * into one static cluster. One consistent update loads their single stud connection with the upper
 * brick's weight. A pull upward then breaks that connection, which splits the bricks into two
 * clusters and raises ConstructionBroke once.
 */
using System;
using System.Collections.Generic;
using TelroDex;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.MRBPhysics;

namespace Tests
{
    public class BrickPhysicsTests : TestBase
    {
        /// <summary>
        /// A 2x2 brick three plates high (LDraw units), its origin on a corner stud.
        /// </summary>
        static BrickConfiguration Brick2x2()
        {
            var configuration = ScriptableObject.CreateInstance<BrickConfiguration>();
            foreach (var x in new[] { 0, 20 })
            {
                foreach (var z in new[] { 0, 20 })
                {
                    // Stud positions are in LDraw units: studs sit 20 apart, so x and z of 0 and
                    // 20 give the four studs of a 2x2. The up studs are at y 24, the top of three
                    // 8-unit plates, and the down studs are at y 0.
                    configuration.UpStuds.studs.Add(new Vector3Int(x, 24, z));
                    configuration.DownStuds.studs.Add(new Vector3Int(x, 0, z));
                }
            }
            Set(configuration, "brickSize", new Vector3Int(2, 3, 2));
            Set(configuration, "brickScale", new Vector3(40, 24, 40));
            Set(configuration, "mass", 2f);
            // (10, 12, 10) lies midway between the studs at 0 and 20 and halfway up the 24-unit
            // height.
            Set(configuration, "centerOfMass", new Vector3(10, 12, 10));
            Set(configuration, "inertiaTensor", MRBMathHelper.GetInertiaTensorForBox(new Vector3(40, 24, 40), 2f));
            return configuration;
        }

        static SimulatedBrick Brick(ConstructionSpot spot, BrickConfiguration configuration, Vector3 position, bool anchor)
        {
            var go = new GameObject(anchor ? "Anchor" : "Brick");
            // Unity wakes components added to an inactive object only when it is activated, so
            // IsAnchor, brickId and ConstructionSpot are all set before SimulatedBrick first runs.
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<RootBinding<BrickShapeAndColor>>().SetImmediate(new BrickShapeAndColor(configuration));
            var brick = go.AddComponent<SimulatedBrick>();
            brick.IsAnchor = anchor;
            // The two bricks are given different ids, 1 for the anchor and 2 for the other.
            brick.brickId = anchor ? 1 : 2;
            brick.ConstructionSpot = spot;
            go.SetActive(true);
            return brick;
        }

        [Fact] // J61
        public void StudConnectedBricksFormOneClusterCarryGravityAndBreakUnderAPull()
        {
            var parameters = ScriptableObject.CreateInstance<PhysicsParameters>();
            parameters.gravity = new Vector3(0, -9.81f, 0);
            parameters.breakPressureNegative = 0.01f;
            parameters.collisionForceSmoothingTime = 0;
            var clusterPrefab = new GameObject("Cluster");
            // The prefab is kept inactive so that its own components never wake; only the clusters
            // made from it do.
            clusterPrefab.SetActive(false);
            clusterPrefab.AddComponent<Rigidbody>();
            clusterPrefab.AddComponent<ClusterRootBinding>();
            clusterPrefab.AddComponent<ClusterCollision>();
            var physics = Root("Physics");
            Add<StateManager>(physics, "layerDefinitions", SceneData.LayerDefinitions());
            Add<ConsistentServicesStepper>(physics, "simulatingLayerStates", new List<LayerState>(), "pauseLayerStates", new List<LayerState>(), "resetLayerStateTransitions", new List<LayerStateTransition>());
            Add<PhysicsManager>(physics, "MRBPhysicsParameters", parameters);
            var manager = Add<BrickClusterManager>(physics, "clusterPrefab", clusterPrefab);
            physics.SetActive(true);
            var broke = 0;
            manager.ConstructionBroke += () => broke++;

            // Only its transform is read while the graph is built, so it stays inactive (unawakened).
            var spot = Root("Spot").AddComponent<ConstructionSpot>();
            var configuration = Brick2x2();
            var anchor = Brick(spot, configuration, Vector3.zero, true);
            // At y 24 the upper brick's down studs (local y 0) land on the anchor's up studs (y
            // 24), which gives the graph its one stud connection.
            var brick = Brick(spot, configuration, new Vector3(0, 24, 0), false);
            Frames();
            var bricks = new List<SimulatedBrick> { anchor, brick };
            var nodePool = new Pool<BrickGraphNode<SimulatedBrick>>();
            var edgePool = new Pool<BrickGraphStudEdge<SimulatedBrick>>();
            var graph = new BrickGraph<SimulatedBrick>(new BrickGraphNodeFactory<SimulatedBrick>(nodePool), new SimulatedBrickNodesAtStudConnector(edgePool), nodePool, edgePool);
            new SimulatedGraph(graph).CreateGraph(bricks);
            manager.RebuildAllClusters(bricks, graph);

            var cluster = Assert.Single(manager.Clusters);
            Assert.Same(cluster, brick.Cluster);
            Assert.Equal(ClusterType.StaticAnchor, cluster.clusterType);
            // 4 is the two bricks' masses of 2 added together.
            Assert.Equal(4f, cluster.Rigidbody.mass);
            // The anchor's centre of mass is (10, 12, 10) and the upper brick's is (10, 36, 10),
            // since it sits 24 higher; their mean gives y 24.
            Assert.Equal(new Vector3(10, 24, 10), cluster.Rigidbody.centerOfMass);

            var connection = Assert.Single(brick.connectionsDown);
            manager.UpdateConsistent();
            // The connection carries the upper brick's weight upward: mass 2 times 9.81.
            Assert.Equal(new Vector3(0, 2 * 9.81f, 0), connection.Force);
            Assert.False(connection.WouldBreak);

            // The upward pull of 100 is far more than the 19.62 weight, so the stud joint is under
            // tension well above breakPressureNegative of 0.01.
            brick.AddForceAtPosition(new Vector3(0, 100, 0), brick.WorldCenterOfMass);
            manager.UpdateConsistent();

            Assert.True(connection.Broken);
            Assert.Empty(brick.connectionsDown);
            // After the break, the anchor keeps the original cluster and the freed brick gets its
            // own free-falling one.
            Assert.Equal(2, new List<Cluster>(manager.Clusters).Count);
            Assert.Equal(ClusterType.FreeFalling, brick.Cluster.clusterType);
            Assert.Same(cluster, anchor.Cluster);
            Assert.True(manager.ConstructionBroken);
            Assert.Equal(1, broke);
        }
    }
}
