using System;
using System.Collections;
using System.Collections.Generic;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.ConsistentPhysics;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// Makes one cluster (one rigidbody) of each group of connected simulated bricks, solves the
    /// forces in their connections on each consistent step and breaks the connections that are
    /// overloaded; the bricks of a broken cluster are clustered again.
    /// </summary>
    public class BrickClusterManager : SingletonInitializationBehaviour<BrickClusterManager>, IConsistentService, ISceneEventDispatcher
    {
        /// <summary>
        /// Instantiated once per cluster; holds a Rigidbody, a ClusterRootBinding and a ClusterCollision.
        /// </summary>
        [SerializeField]
        private GameObject clusterPrefab;
        [SerializeField]
        private string collisionSceneEventId = "BrickCollision";

        [Injected]
        private PhysicsManager physicsManager;

        private readonly List<Cluster> clusters = new List<Cluster>();
        private readonly HashSet<int> visitedBricks = new HashSet<int>();
        private readonly SimulatedGraphNodeVisitor nodeVisitor = new SimulatedGraphNodeVisitor();
        private readonly SimulatedGraphEdgeVisitor edgeVisitor = new SimulatedGraphEdgeVisitor();
        private readonly Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool = new Pool<BrickGraphStudEdge<SimulatedBrick>>();

        public IEnumerable<Cluster> Clusters => clusters;

        /// <summary>
        /// Set when a connection broke since the clusters were last built.
        /// </summary>
        public bool ConstructionBroken { get; private set; }

        public event Action ConstructionBroke;
        public event Action<string, Vector3, Transform> SceneEvent;

        public int Order => (int)IConsistentServiceOrder.BridgePhysicsSolver;
        public Action InitializeSimulation => null;
        public Action BeforePhysics2D => null;
        public Action UpdateConsistent => SolveClusters;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out physicsManager));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            ConsistentServicesStepper.RegisterConsistentService(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            ConsistentServicesStepper.UnRegisterConsistentService(this);
        }

        public void RebuildAllClusters(List<SimulatedBrick> clusterable, BrickGraph<SimulatedBrick> graph)
        {
            DestroyAllClusters();
            ConstructionBroken = false;

            visitedBricks.Clear();
            foreach (var brick in clusterable)
            {
                if (visitedBricks.Contains(brick.GetInstanceID()))
                    continue;
                BuildCluster(CreateCluster(graph), brick, false, null);
            }
        }

        public void DestroyAllClusters()
        {
            foreach (var cluster in clusters)
                cluster.Destroy(true);
            clusters.Clear();
        }

        /// <summary>
        /// Reports an impact as a scene event at its point, for sounds and effects.
        /// </summary>
        public void NotifyCollision(Vector3 point, float impulse, Collider thisCol, Collider otherCol)
        {
            SceneEvent?.Invoke(collisionSceneEventId, point, null);
        }

        private Cluster CreateCluster(BrickGraph<SimulatedBrick> graph)
        {
            var cluster = new Cluster(graph, edgePool, physicsManager.MRBPhysicsParameters);
            cluster.SetInstance(GlobalEntityInstantiator.InstantiateObject(clusterPrefab, "Clusters", name: "Cluster"));
            clusters.Add(cluster);
            return cluster;
        }

        /// <summary>
        /// Fills the cluster with every brick reachable from the start brick in the graph. A new
        /// piece of a broken cluster takes over the velocity the broken one has at the piece's
        /// centre of mass.
        /// </summary>
        private void BuildCluster(Cluster cluster, SimulatedBrick startBrick, bool wasReused, Cluster brokenCluster)
        {
            nodeVisitor.currentCluster = cluster;
            edgeVisitor.currentCluster = cluster;
            BrickGraphTraverser.VisitNodesRecursive(cluster.brickGraph.GetNode(startBrick), visitedBricks, nodeVisitor, edgeVisitor);
            cluster.FinalizeCluster(wasReused);
            if (brokenCluster != null && !wasReused && !cluster.IsStaticCluster)
            {
                cluster.Rigidbody.velocity = brokenCluster.GetVelocityAtPosition(cluster.WorldCenterOfMass);
                cluster.Rigidbody.angularVelocity = brokenCluster.Rigidbody.angularVelocity;
            }
            ClusterForceSolver.InitializeCluster(cluster, brokenCluster != null);
        }

        /// <summary>
        /// Runs after the physics step: solves each cluster that needs it, breaks what is overloaded
        /// and ends the cluster's physics frame.
        /// </summary>
        private void SolveClusters()
        {
            // Clusters split off in this step are added at the end and solved in this pass too.
            for (var i = 0; i < clusters.Count; i++)
            {
                var cluster = clusters[i];
                ClusterForceSolver.Update(cluster, ConsistentServicesStepper.DeltaTime);
                if (cluster.NeedsResolve)
                {
                    var physicsParams = cluster.PhysicsParams;
                    var iterations = physicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively ? physicsParams.iterationsPerFrame : 1;
                    var keepSolving = true;
                    for (var n = 0; n < iterations && keepSolving; n++)
                        keepSolving = ClusterForceSolver.SolveClusterForces(cluster);
                    cluster.NeedsResolve = keepSolving;

                    ClusterForceSolver.GetBrokenConnections(cluster, cluster.BrokenConnections, out _);
                    if (cluster.BrokenConnections.Count > 0 && !physicsParams.debugDontBreak)
                        BreakConnections(cluster);
                }
                cluster.FinishPhysicsFrame();
            }
        }

        private void BreakConnections(Cluster cluster)
        {
            foreach (var breakData in cluster.BrokenConnections)
            {
                var connection = breakData.connection;
                if (cluster.PhysicsParams.debugLogBreakConnection)
                    Debug.Log($"Connection {connection.ConnectionId} broke at {breakData.breakValue}", connection.Brick.gameObject);
                connection.Break();
                SimulatedBrickGraphEdgesBreaker.BreakEdges(cluster.brickGraph, connection.Brick, connection.ConnectedBrick, cluster.edgePool);
            }

            // The piece holding the primary anchor (or the first brick) stays in this cluster and
            // keeps its type; every other piece becomes a cluster of its own.
            var bricks = new List<SimulatedBrick>(cluster.Bricks);
            if (cluster.IsAnchored)
                bricks.Insert(0, cluster.Anchors[0].brick);
            cluster.ResetBrickGraph(cluster.brickGraph);

            visitedBricks.Clear();
            foreach (var brick in bricks)
            {
                if (visitedBricks.Contains(brick.GetInstanceID()))
                    continue;
                var wasReused = visitedBricks.Count == 0;
                BuildCluster(wasReused ? cluster : CreateCluster(cluster.brickGraph), brick, wasReused, cluster);
            }

            ConstructionBroken = true;
            ConstructionBroke?.Invoke();
        }
    }
}
