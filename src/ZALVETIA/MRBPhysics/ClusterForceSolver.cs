/*
 * Works out the force and torque carried by every connection in a brick cluster, so that
 * connections that would break can be found. InitializeCluster ranks bricks by breadth-first
 * distance from the anchor and collision bricks, loads them into a BrickSortContainer and derives
 * BricksSortedForSolving. SolveClusterForces then visits bricks in that order. Each brick either
 * hands its whole remaining load to its single open connection or spreads it over several open
 * connections through an inverted stiffness matrix, moving any excess to neighbours. In iterative
 * mode repeated calls refine per-brick displacements until bricks reach precision. Update gathers
 * and smooths collision loads, and GetBrokenConnections reads the solved connections.
 */
using System.Collections.Generic;
using System.IO;
using TelroDex;
using ZALVETIA.Essentials.Math;
using ZALVETIA.GameSDK;
using ZALVETIA.Undo;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Single;
using Shapes;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// Stateless: all solver state lives on the Cluster, its bricks and their connections, so
    /// callers must run InitializeCluster before the first SolveClusterForces and again whenever
    /// the brick graph changes.
    /// </summary>
    public static class ClusterForceSolver
    {
        /// <summary>
        /// Graph distances must come first because they fill TempBricksToBeSorted, which
        /// _AddBricksToSortContainers consumes. In iterative mode, collision forces survive a
        /// reclustering, and one _ComputeForces pass seeds the iterative data. The other modes
        /// always clear collision forces and leave the force pass to SolveClusterForces.
        /// </summary>
        public static void InitializeCluster(Cluster cluster, bool forReclustering)
        {
            _ComputeGraphDistance(cluster);

            cluster.ClusterSolveCount = 0;
            cluster.ClusterBrickSolveCount = 0;
            cluster.ForceSolveTime = 0.0f;
            cluster.FirstReachedPrecisionInFrame = 0;
            cluster.NeedsResolve = true;
            cluster.iterativeSolveError = (0.0f, 0.0f);
            // A fresh list each time, so an order built for an earlier brick graph is never
            // reused.
            cluster.BricksSortedForSolving = new List<SimulatedBrick>();

            if (cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively)
            {
                // Arguments: reset iterative data and displacements, clear matrix caches, and
                // clear collision forces unless this is a reclustering.
                _InitializeSolveClusterForces(cluster, true, true, !forReclustering);
                _AddBricksToSortContainers(cluster);
                _GenerateBrickSolveList(cluster);
                _ComputeForces(cluster);
            }
            else
            {
                _InitializeSolveClusterForces(cluster, false, true, true);
                _AddBricksToSortContainers(cluster);
                _GenerateBrickSolveList(cluster);
            }
        }
        
        /// <summary>
        /// Per-brick collision data is cleared first because _ComputeAccelerationFromCollisions
        /// adds into CollisionForceTorqueLast with +=; without the reset, earlier frames'
        /// collisions would pile up. The smoothed brick forces are updated last, so they chase the
        /// values accumulated in this call.
        /// </summary>
        public static void Update(Cluster cluster, float deltaTime)
        {
            foreach (SimulatedBrick brick in cluster.Bricks)
            {
                brick.BrickWithCollision = false;
                brick.CollisionForceTorqueLast = Vector6.zero;
            }

            var accelFromCollision = _ComputeAccelerationFromCollisions(cluster);
            // The cluster-level collision acceleration is smoothed before
            // ComputeClusterAcceleration runs, so the cluster sees the smoothed value rather than
            // this frame's raw spike.
            _UpdateCollisionForcesWithSmoothing(cluster, accelFromCollision, deltaTime);
            cluster.ComputeClusterAcceleration();
            
            foreach (var brick in cluster.Bricks)
                _SmoothBrickCollisionForces(brick, cluster.PhysicsParams, deltaTime);
        }
        
        /// <summary>
        /// Returns true only in iterative mode while at least one non-anchor brick has not reached
        /// precision, so a caller can keep calling until it gets false. Non-iterative modes,
        /// clusters made only of anchors and clusters past the time budget all return false.
        /// </summary>
        public static bool SolveClusterForces(Cluster cluster)
        {
            var isIterative = cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively;
            var result = false;
            var physicsParams = cluster.PhysicsParams;
            
            // The budget is checked before the time is added. With a 1.0 s limit and 0.02 s steps,
            // the call that starts at 1.0 still solves, and the one that starts at 1.02 stops.
            if(physicsParams.stopIteratingAfterSeconds > 0.0f && cluster.ForceSolveTime > physicsParams.stopIteratingAfterSeconds)
                return result = false;
            
            cluster.ForceSolveTime += ConsistentServicesStepper.DeltaTime;
            
            if(cluster.IsClusterOnlyAnchors)
                return result = false;
            
            // Clears ForceTorque and the computed flags only, keeping iterative estimates,
            // displacements and cached inverse matrices, so the iteration continues from its
            // previous state.
            _InitializeSolveClusterForces(cluster, false, false, false);
            
            // With NoBrickSort the order built in InitializeCluster is reused, since
            // BricksSortedForSolving is not rebuilt here.
            if (physicsParams.graphSortAlgorithm != GraphSortAlgorithm.NoBrickSort)
            {
                _AddBricksToSortContainers(cluster);
                _GenerateBrickSolveList(cluster);
            }
            _ComputeForces(cluster);
            cluster.ClusterSolveCount++;

            if (isIterative)
            {
                // In the iterative branch a connection's ForceTorque is only meaningful after this
                // call averages the two sides' estimates.
                result = _ComputeOutputForces(cluster, out var error);
                cluster.iterativeSolveError = error;

                // Recorded once: ClusterSolveCount is at least 1 here, so a stored value is never
                // 0 and the check fails afterwards. A false result means every non-anchor brick
                // reports precision.
                if (cluster.FirstReachedPrecisionInFrame == 0 && !result)
                {
                    cluster.FirstReachedPrecisionInFrame = cluster.ClusterSolveCount;
                    if (physicsParams.debugLogClusterPrecisionReached)
                        Debug.Log("Cluster reached precision in frame " + cluster.FirstReachedPrecisionInFrame, cluster.Rigidbody.gameObject);
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Visits each brick's connectionsDown, computes break values, and fills results with the
        /// connections flagged WouldBreak after clearing the list. mostStressedBrick holds the
        /// first connection with the highest break value strictly above zero, and stays null if
        /// none exceeds zero.
        /// </summary>
        public static void GetBrokenConnections(Cluster solvedCluster, List<BrickBreakData> results, out BrickBreakData mostStressedBrick)
        {
            results.Clear();
            var bricks = solvedCluster.Bricks;

            var highestBreakValue = 0.0f;
            mostStressedBrick = null;
            
            for (var i = 0; i < bricks.Count; i++)
            {
                foreach (var brickConnection in bricks[i].connectionsDown)
                {
                    brickConnection.ComputeBreakValues(solvedCluster);
                    var breakValue = brickConnection.BreakValue;

                    if (breakValue > highestBreakValue)
                    {
                        highestBreakValue = breakValue;
                        mostStressedBrick = new BrickBreakData
                        {
                            breakValue = breakValue,
                            connection = brickConnection
                        };
                    }

                    if (!brickConnection.WouldBreak)
                        continue;
                    
                    results.Add(new BrickBreakData()
                    {
                        breakValue =  breakValue,
                        connection = brickConnection
                    });
                }
            }
        }

        /// <summary>
        /// For each connection not already finalised, ForceTorque becomes the mean of the two
        /// sides' iterative estimates. If one side's estimate is (10,0,0) and the other's is
        /// (12,0,0), the result is (11,0,0). The return value is true when any non-anchor brick
        /// still lacks precision.
        /// </summary>
        private static bool _ComputeOutputForces(Cluster cluster, out (float, float) error)
        {
            var bricks = cluster.Bricks;
            var squaredForceErrorIterAverage = 0.0f;
            var squaredTorqueErrorIterAverage = 0.0f;
            var brickConnectionCount = 0;
            var anyBrickNotConverged = false;

            for (var i = 0; i < bricks.Count; i++)
            {
                var brick = bricks[i];

                // Anchors are never solved, so their precisionReached flag would otherwise keep
                // the cluster unconverged forever.
                if (!brick.precisionReached && !brick.IsAnchor)
                    anyBrickNotConverged = true;

                foreach (var connection in brick.connectionsDown)
                {
                    if (connection.IsForceAndTorqueComputed) 
                        continue;
                    
                    connection.ForceTorque =
                        (connection.downData.iterativeForceTorque +
                         connection.upData.iterativeForceTorque) * 0.5f;

                    brickConnectionCount++;
                }
            }

            // Guards the division when every connection was already computed and none was counted.
            if (brickConnectionCount > 0)
            {
                squaredForceErrorIterAverage /= brickConnectionCount;
                squaredTorqueErrorIterAverage /= brickConnectionCount;
            }

            error.Item1 = Mathf.Sqrt(squaredForceErrorIterAverage);
            error.Item2 = Mathf.Sqrt(squaredTorqueErrorIterAverage);

            return anyBrickNotConverged;
        }

        /// <summary>
        /// Eases the smoothed per-brick collision force toward this frame's accumulated value over
        /// collisionForceSmoothingTime.
        /// </summary>
        private static void _SmoothBrickCollisionForces(SimulatedBrick brick, PhysicsParameters physicsParams, float deltaTime)
        {
            brick.CollisionForceTorqueSmoothed = MRBMathHelper.SmoothVector6(brick.CollisionForceTorqueSmoothed,
                brick.CollisionForceTorqueLast, deltaTime, physicsParams.collisionForceSmoothingTime);
        }

        private static void _UpdateCollisionForcesWithSmoothing(Cluster cluster, Vector6 accelFromCollision, float deltaTime)
        {
            cluster.LastCollisionAcceleration = MRBMathHelper.SmoothVector6(cluster.LastCollisionAcceleration, accelFromCollision,
                deltaTime, cluster.PhysicsParams.collisionForceSmoothingTime);
        }
        
        /// <summary>
        /// Clears collisionBricks and refills it with the bricks hit this frame;
        /// _ComputeGraphDistance later uses this list as extra seeds. Each collision load goes two
        /// places: it is added to its brick about the brick's centre of mass, and to a running sum
        /// about the cluster's centre of mass. The cluster sum becomes an acceleration: linear is
        /// force divided by mass, angular is the inverse world inertia tensor times torque.
        /// </summary>
        private static Vector6 _ComputeAccelerationFromCollisions(Cluster cluster)
        {
            cluster.collisionBricks.Clear();
            
            if (!cluster.AnyUnresolvedCollision)
                return Vector6.zero;

            var translatedForceTorqueSum = Vector6.zero;
            var unresolvedCollisionsList = cluster.unresolvedCollisions;
            // Sorting with CollisionComparer fixes the order in which collisions are accumulated.
            unresolvedCollisionsList.Sort(CollisionComparer.instance);
            
            foreach (var collision in unresolvedCollisionsList)
            {
                var brick = collision.brick;
                // BrickWithCollision was cleared in Update, so the Contains check runs at most
                // once per brick per call even when a brick has many collisions.
                if (!brick.BrickWithCollision)
                {
                    if (!cluster.collisionBricks.Contains(brick))
                        cluster.collisionBricks.Add(brick);
                    
                    brick.BrickWithCollision = true;
                }

                // Fatal collisions are scaled by fatalCollisionsMass times the gravity magnitude.
                // With 2 and 9.81 the factor is 19.62; other collisions use 1.
                var fatalCollisionForceFactor = collision.isFatal
                    ? cluster.PhysicsParams.fatalCollisionsMass * cluster.PhysicsParams.gravity.magnitude
                    : 1.0f;

                var collisionForceTorque = collision.forceTorque * fatalCollisionForceFactor;
                brick.CollisionForceTorqueLast += collisionForceTorque.TranslateForceAndTorque(collision.position, brick.WorldCenterOfMass);

                translatedForceTorqueSum += collisionForceTorque.TranslateForceAndTorque(collision.position, cluster.WorldCenterOfMass);
            }

            var collisionAccelFromCluster = new Vector6(translatedForceTorqueSum.lin / cluster.Mass, cluster.WorldInertiaTensor.inverse * translatedForceTorqueSum.rot);
            return collisionAccelFromCluster;
        }
        
        /// <summary>
        /// initializeIterativeForce resets per-connection iterative data and per-brick displacement
        /// and precision. resetMatrixCaches drops cached brick matrices. resetCollisionForces
        /// zeroes both collision force fields. ForceTorque and IsForceAndTorqueComputed are cleared
        /// on every connection regardless of the flags.
        /// </summary>
        private static void _InitializeSolveClusterForces(Cluster cluster, bool initializeIterativeForce, bool resetMatrixCaches, bool resetCollisionForces)
        {
            var bricks = cluster.Bricks;
            
            for (var i = 0; i < bricks.Count; i++)
            {
                var brick = bricks[i];

                if (resetMatrixCaches)
                    brick.ResetMatrixCache();
                
                if(resetCollisionForces)
                {
                    brick.CollisionForceTorqueLast = Vector6.zero;
                    brick.CollisionForceTorqueSmoothed = Vector6.zero;
                }

                foreach (var connection in brick.connectionsDown)
                {
                    connection.ForceTorque = Vector6.zero;
                    if (initializeIterativeForce)
                        connection.ResetIterativeData();

                    connection.IsForceAndTorqueComputed = false;
                }
                
                if (initializeIterativeForce)
                {
                    brick.displacement = Vector6.zero;
                    brick.lastDisplacementDelta = Vector6.zero;
                    brick.precisionReached = false;
                }
            }
        }

        /// <summary>
        /// Drains the sort container in its chosen order and numbers each brick from 1, since 0
        /// means unsorted in _ComputeGraphDistance. When a brick's connections are marked computed,
        /// the container is told about each neighbour so it can reorder them. In SolveNaiveOnce
        /// every brick is marked, so the whole graph is ordered in one sweep.
        /// </summary>
        private static void _GenerateBrickSolveList(Cluster cluster)
        {
            var bricksContainer = cluster.BricksContainer;
            var brickCount = 1;
            SimulatedBrick brick;

            cluster.BricksSortedForSolving.Clear();

            while ((brick = bricksContainer.GetNextBrickInOrder(out var canBeComputedImmediately)) != null)
            {
                brick.BrickSolverIndex = brickCount++;

                if (canBeComputedImmediately)
                {
                    cluster.BricksSortedForSolving.Add(brick);
                    _SetForceTorqueComputedAndUpdateBricksContainer(cluster, brick);
                }
                else
                {
                    cluster.BricksSortedForSolving.Add(brick);
                    if (cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveNaiveOnce)
                        _SetForceTorqueComputedAndUpdateBricksContainer(cluster, brick);
                }
                
                bricksContainer.RemoveBrick(brick);

                // Safety stop if the container keeps returning bricks; the solve list is then left
                // partial.
                if (brickCount > 10000)
                {
                    Debug.LogError("Deadlock in _GenerateBrickSolveList!", cluster.Instance);
                    return;
                }
            }

            // The computed flags set while ordering only drove the ordering, so they are cleared
            // again before forces are solved. Matrix caches are dropped in the non-iterative modes
            // only.
            _InitializeSolveClusterForces(cluster, false, cluster.PhysicsParams.forceSolveAlgorithm != ForceSolveAlgorithm.SolveIteratively, false);
        }
        
        /// <summary>
        /// Marks every still-open connection of the brick as computed and updates the brick on the
        /// other side. For up connections that is c.Brick and for down ones c.ConnectedBrick,
        /// matching how _ComputeGraphDistance walks neighbours.
        /// </summary>
        private static void _SetForceTorqueComputedAndUpdateBricksContainer(Cluster cluster, SimulatedBrick brick)
        {
            brick.DoForAllConnections((c, upConnection) =>
            {
                if (c.IsForceAndTorqueComputed)
                    return;

                c.IsForceAndTorqueComputed = true;

                if (upConnection)
                    cluster.BricksContainer.UpdateBrick(c.Brick);
                else
                    cluster.BricksContainer.UpdateBrick(c.ConnectedBrick);
            });
        }
        
        /// <summary>
        /// Order matters: a brick reached later can treat the connections finished by earlier
        /// bricks as known loads.
        /// </summary>
        private static void _ComputeForces(Cluster cluster)
        {
            for (var i = 0; i < cluster.BricksSortedForSolving.Count; i++)
                _ComputeForces(cluster, cluster.BricksSortedForSolving[i]);
            
            if (cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively)
                _PropergateForceForAnchors(cluster);
        }
        
        /// <summary>
        /// Anchors are not in the solve list, so their connections only have an estimate from the
        /// neighbour's side. Copying it across makes both sides equal, and the average in
        /// _ComputeOutputForces equals that estimate.
        /// </summary>
        private static void _PropergateForceForAnchors(Cluster cluster)
        {
            var anchors = cluster.Anchors;

            for (var a = 0; a < anchors.Count; a++)
            {
                var anchor = anchors[a];
                var brick = anchor.brick;
            
                foreach (var c in brick.connectionsDown)
                    c.downData.iterativeForceTorque = c.upData.iterativeForceTorque;
            
                foreach (var c in brick.connectionsUp)
                    c.upData.iterativeForceTorque = c.downData.iterativeForceTorque;
            }
        }
        
        /// <summary>
        /// Linear part is mass times gravity minus the cluster's linear acceleration. For a 1 kg
        /// brick in free fall with both at (0,-9.81,0), it is zero. The torque part is the brick's
        /// inertia about the cluster centre of mass times the negated angular acceleration, skipped
        /// when that acceleration is zero. The smoothed collision load is added on top.
        /// </summary>
        private static Vector6 GetExternalForceTorque(Cluster cluster, SimulatedBrick brick)
        {
            var rotAccel = cluster.LastAcceleration.rot;
            var computedTorque = rotAccel.sqrMagnitude > 0.0f ? -(brick.GetWorldInertiaTensorRelativeTo(cluster.WorldCenterOfMass) * rotAccel).XYZ() : Vector3.zero;
            
            return new Vector6(
                brick.Mass * (cluster.PhysicsParams.gravity - cluster.LastAcceleration.lin),
                computedTorque
            ) + brick.CollisionForceTorqueSmoothed;
        }

        /// <summary>
        /// Balances one brick: it sums the external load with the known connection forces and gives
        /// the remainder to the open connections. In iterative mode, neighbours' current estimates
        /// for open connections are also counted as known.
        /// </summary>
        private static void _ComputeForces(Cluster cluster, SimulatedBrick brick)
        {
            var physicsParams = cluster.PhysicsParams;
            var isIterativeAlgorithm = physicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively;
            var isAnyConnectionWithError = false;
            var totalOpenConnectionsCount = 0;
            
            brick.DoForAllConnections((c, upConnection) =>
            {
                if (!c.IsForceAndTorqueComputed)
                    totalOpenConnectionsCount++;

                // Once any connection reports too high an error the check stops, but open
                // connections are still counted.
                if (isAnyConnectionWithError)
                    return;

                isAnyConnectionWithError = isAnyConnectionWithError || c.IsIterativeErrorTooHigh(physicsParams);
            });

            // Results are final in every non-iterative mode. In iterative mode they are final only
            // with exactly one open connection and the debug flag off. Iterative with 2 open
            // connections gives false, so the brick keeps refining.
            var setIsForceAndTorqueComputed = (totalOpenConnectionsCount == 1 || !isIterativeAlgorithm) && (!isIterativeAlgorithm || !physicsParams.debugSolveAllConnectionsIteratively);
            // A brick may skip work only when iterating, after the first solve, and with its
            // collision load settled so that the raw and smoothed values are exactly equal.
            var isCollisionForceUnchanged = !setIsForceAndTorqueComputed 
                                            && cluster.ClusterSolveCount > 0 
                                            && isIterativeAlgorithm 
                                            && brick.CollisionForceTorqueLast == brick.CollisionForceTorqueSmoothed;

            var wasPrecisionReached = brick.precisionReached;
            brick.precisionReached = false;
            
            // Skipping keeps the connection estimates from the previous pass and counts the brick
            // as converged.
            if (isCollisionForceUnchanged 
                && !isAnyConnectionWithError
                && brick.IsLastDisplacementBelowPrecisionThreshold(physicsParams))
            {
                brick.precisionReached = true;
                
                if (!wasPrecisionReached && physicsParams.debugLogBrickPrecisionReached)
                    Debug.Log("Brick reached precision " + brick.gameObject, brick.gameObject);
                
                return;
            }

            if (wasPrecisionReached 
                && physicsParams.debugLogBrickPrecisionReached)
            {
                Debug.Log("Brick lost precision " + brick.gameObject, brick.gameObject);
            }

            // A brick whose results are final needs no further iterations, so it counts as
            // converged.
            if (setIsForceAndTorqueComputed)
                brick.precisionReached = true;
            
            var externalForceTorque = GetExternalForceTorque(cluster, brick);
            var ft = externalForceTorque;

            // With nothing open there is nowhere to put the load. This is only expected for bricks
            // added as collision seeds, so only other bricks log an error.
            if (totalOpenConnectionsCount == 0)
            {
                if(!brick.BrickWithCollision)
                    Debug.LogError("MRBPHysics: _ComputeForcesInternal algorithm error: no open connections to compute forces!", brick.gameObject);

                return;
            }
            
            // ft collects the net load about the brick's centre of mass. Finished connections are
            // moved from their contact point and scaled by GetUpInverseFactor.
            brick.DoForAllConnections((c, upConnection) =>
            {
                var inverseFactor = c.GetUpInverseFactor(brick);
                
                if (c.IsForceAndTorqueComputed)
                {
                    ft += c.ForceTorque.TranslateForceAndTorque(c.ContactPointWorldSpace, brick.WorldCenterOfMass) * inverseFactor;
                    return;
                }
                
                if (isIterativeAlgorithm && !setIsForceAndTorqueComputed)
                {
                    var ftNeighbour = c.GetForceTransferredByNeighbour(upConnection);
                    
                    ft += ftNeighbour.TranslateForceAndTorque(c.ContactPointWorldSpace, brick.WorldCenterOfMass) * inverseFactor;
                }
            });

            // One open connection must carry the whole remainder, so no matrix solve is needed.
            if (totalOpenConnectionsCount == 1 && !physicsParams.debugSolveAllConnectionsIteratively)
            {
                _SolveSingleOpenConnection(cluster, brick, ft, setIsForceAndTorqueComputed);
                return;
            }
            
            _SolveUnknownForcesByNaturalDistribution(cluster, brick, ft, setIsForceAndTorqueComputed);
        }
        
        private static void _CheckValidForceDistribution(SimulatedBrick brick, Vector6 ftToCheck)
        {
            var physicsParams = brick.Cluster.PhysicsParams;
            var isIterativeAlgorithm = physicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively;
            var ftSum = new Vector6();
            var brickWorldPos_CoM = brick.WorldCenterOfMass;

            var maxMagForce = 0.0f;
            var maxMagTorque = 0.0f;

            brick.DoForAllConnections((c, upConnection) =>
            {
                var inverseFactor = c.GetUpInverseFactor(brick);
                var connectionData = c.GetConnectionData(upConnection);
                Vector6 ft;
                
                if (isIterativeAlgorithm)
                    ft = connectionData.iterativeForceTorque;
                else
                {
                    if (!c.IsForceAndTorqueComputed)
                        Debug.LogError("IsForceAndTorqueComputed=false in CheckValidForceDistribution", brick);
                    
                    ft = c.ForceTorque;
                }

                var torqueFromForce = Vector3.Cross(c.ContactPointWorldSpace - brickWorldPos_CoM, ft.lin);
                ft.rot += torqueFromForce;
                
                maxMagForce = Mathf.Max(maxMagForce, ft.lin.magnitude);
                maxMagTorque = Mathf.Max(maxMagTorque, ft.rot.magnitude);

                ftSum += ft * inverseFactor;
            });

            var diff = ftSum + ftToCheck;
            var errorFactor = 0.001f;
            
            maxMagForce = Mathf.Max(maxMagForce, ftSum.lin.magnitude);
            maxMagForce = Mathf.Max(maxMagForce, ftToCheck.lin.magnitude);
            maxMagForce = Mathf.Max(maxMagForce, 10000.0f);
            
            maxMagTorque = Mathf.Max(maxMagTorque, ftSum.rot.magnitude);
            maxMagTorque = Mathf.Max(maxMagTorque, ftToCheck.rot.magnitude);
            maxMagTorque = Mathf.Max(maxMagTorque, 100000.0f);
            
            var absoluteErrorForce = errorFactor * maxMagForce;
            var absoluteErrorTorque = errorFactor * maxMagTorque;
            
            bool isForceSumBelow = diff.lin.magnitude < absoluteErrorForce;
            bool isTorqueSumBelow = diff.rot.magnitude < absoluteErrorTorque;
            
            if (!isForceSumBelow)
            {
                var relativeErrorPercent = (diff.lin.magnitude / maxMagForce)*100.0f;
                
                if (!isTorqueSumBelow)
                {
                    var relativeErrorPercentTorque = (diff.rot.magnitude / maxMagTorque)*100.0f;
                    var maxRelativeErrorPercent = Mathf.Max(relativeErrorPercent, relativeErrorPercentTorque);
                    Debug.LogError("Force and Torque not correct by " + maxRelativeErrorPercent.ToString("F1") + " % in CheckValidForceDistribution", brick);
                }
                else
                    Debug.LogError("Force not correct by " + relativeErrorPercent.ToString("F1") + " % in CheckValidForceDistribution", brick);
            }
            else if (!isTorqueSumBelow)
            {
                var relativeErrorPercentTorque = (diff.rot.magnitude / maxMagTorque)*100.0f;
                Debug.LogError("Torque not correct by " + relativeErrorPercentTorque.ToString("F1") + " % in CheckValidForceDistribution", brick);
            }
        }

        /// <summary>
        /// The first pass spreads the whole load. Each later pass spreads only the excess that
        /// connections refused, over the connections not yet flagged, until a pass removes nothing.
        /// </summary>
        private static void _SolveUnknownForcesByNaturalDistribution(Cluster cluster, SimulatedBrick brick,
            Vector6 forceTorque, bool setIsForceAndTorqueComputed)
        {
            cluster.ClusterBrickSolveCount++;

            var recursionInProcess = false;
            var ftExcessive = Vector6.zero;

            do
            {
                var ftIn = recursionInProcess ? ftExcessive : forceTorque;
                recursionInProcess = _SolveUnknownForcesByNaturalDistributionRecur(cluster, brick, ftIn, setIsForceAndTorqueComputed, recursionInProcess, out ftExcessive);
            } while (recursionInProcess);
        }
        
        /// <summary>
        /// Negates the load and moves it into the brick's local frame. It then finds a 6-value
        /// displacement, linear in rows 0–2 and angular in rows 3–5, whose connection reactions
        /// balance it. The first pass multiplies by the cached inverse stiffness; recursion passes
        /// build and solve a fresh matrix over the open connections. Connections whose force
        /// exceeds their limit have the excess removed when a neighbour can take it. The excess is
        /// summed about the centre of mass into ftExcessive for the next pass.
        /// </summary>
        private static bool _SolveUnknownForcesByNaturalDistributionRecur(Cluster cluster, SimulatedBrick brick,
            Vector6 forceTorque, bool setIsForceAndTorqueComputed, bool addForcesForRecursion, out Vector6 ftExcessive)
        {
            var isIterative = cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively;
            var inputForce = -forceTorque.InverseTransformDirection(brick.transform);
            var physicsParams = cluster.PhysicsParams;
            var openConnectionCount = 0;

            var requestRecursion = false;

            if (addForcesForRecursion)
            {
                var matrixRecursion = _GetSolveForRecursionMatrix(brick, physicsParams, ref openConnectionCount);
                matrixRecursion.Solve(inputForce.ToDenseMatrix(), brick.displacementResultVector);
            }
            else
            {
                openConnectionCount = ValidateSolveDisplacementMatrix(brick, physicsParams);
                brick.solveDisplacementMatrix.MultiplySimple(inputForce.ToDenseMatrix(), brick.displacementResultVector);
            }

            var displacementNaturalDistribution = new Vector6(
                new Vector3(brick.displacementResultVector[0, 0], brick.displacementResultVector[1, 0], brick.displacementResultVector[2, 0]),
                new Vector3(brick.displacementResultVector[3, 0], brick.displacementResultVector[4, 0], brick.displacementResultVector[5, 0]));

            // Only the first pass of a brick that is still iterating is extrapolated. The stored
            // delta includes the overshoot and is written back, so connection forces follow the
            // overshot displacement.
            if (!addForcesForRecursion
                && !setIsForceAndTorqueComputed)
            {
                displacementNaturalDistribution.lin += _ComputeOvershootDelta(displacementNaturalDistribution.lin, brick.lastDisplacementDelta.lin, physicsParams);
                displacementNaturalDistribution.rot += _ComputeOvershootDelta(displacementNaturalDistribution.rot, brick.lastDisplacementDelta.rot, physicsParams);
                brick.lastDisplacementDelta = displacementNaturalDistribution;
                
                displacementNaturalDistribution.SetDenseVector(brick.displacementResultVector);
            }
            
            brick.displacement += displacementNaturalDistribution;

            // Appends one line per pass to a per-brick text file under PhysicsLogs.
            if (cluster.PhysicsParams.debugLogIterativeStepsToFile)
                using (StreamWriter w = File.AppendText($"PhysicsLogs\\BrickLog_{brick.brickId}.txt"))
                    w.WriteLine($"Pos:{brick.displacement.lin} Angle:{brick.displacement.rot}");

            var ftExcessiveOut = Vector6.zero;
            // Redistribution needs a second open connection to take the load.
            var solveExcessivePossible = 
                openConnectionCount >= 2 
                && (physicsParams.tryToSolveExcessiveForceRecursively || physicsParams.tryToSolveExcessiveTorqueRecursively);
            
            brick.DoForAllConnections((c, upConnection) =>
            {
                bool computeNewForce;
                var inverseFactor = c.GetUpInverseFactor(brick);
                
                // ValidateSolveDisplacementMatrix cleared every flag at the start of the first
                // pass. Finished connections are flagged there, so recursion passes skip them
                // along with the connections that already shed excess.
                if (addForcesForRecursion)
                    computeNewForce = !c.RecursionFlagExcessiveForce;
                else
                {
                    computeNewForce = !c.IsForceAndTorqueComputed;

                    if (c.IsForceAndTorqueComputed)
                        c.RecursionFlagExcessiveForce = true;
                }

                if (computeNewForce)
                {
                    var ftFromNaturalDistribution = c.GetForceTorqueFromSolvedNaturalDistribution(
                        physicsParams, 
                        brick.displacementResultVector, 
                        upConnection, 
                        physicsParams.useNeighbourBrickMatrixWhenComputingForce);

                    Vector6 ftExcessive;
                    if (c.SetForceTorqueAndComputeExcessive(
                        ftFromNaturalDistribution,
                        setIsForceAndTorqueComputed,
                        upConnection,
                        cluster,
                        out ftExcessive,
                        addForcesForRecursion,
                        solveExcessivePossible))
                    {
                        var connectionData = c.GetConnectionData(upConnection);
                        
                        if (_IsAnyOpenConnectionToDistributeLoad(brick, c))
                        {
                            c.RecursionFlagExcessiveForce = true;
                            // Later connections in this pass are called with
                            // solveExcessivePossible false, so at most one excess is removed per
                            // pass.
                            solveExcessivePossible = false;

                            if (physicsParams.debugLogExcessiveForceRemoval && ftExcessive != Vector6.zero)
                                Debug.Log("Removed excessive FT:" + ftExcessive, brick);

                            connectionData.iterativeForceTorque -= ftExcessive;
                            
                            // Non-iterative: the final force is reduced directly, and the
                            // displacement caused by excess is restarted rather than accumulated
                            // across passes.
                            if (!isIterative)
                            {
                                c.ForceTorque -= ftExcessive;
                                connectionData.displacementFromExcessiveForce = Vector6.zero;
                            }
                            
                            // Converts the removed excess to displacement by dividing by the
                            // spring constants; 50 N over a constant of 1000 gives 0.05. Rotation
                            // is divided per axis in the connection's local frame and turned back
                            // into world space.
                            connectionData.displacementFromExcessiveForce.lin += ftExcessive.lin / connectionData.linSpringConstant;
                            var ftExcessiveRotLocal = c.TransformDirWorld2Local(ftExcessive.rot);
                            connectionData.displacementFromExcessiveForce.rot +=
                                c.TransformDirLocal2World(ftExcessiveRotLocal.DivideComponentwise(connectionData.rotSpringConstant));
                            
                            requestRecursion = true;
                            // Negated so the next pass treats the excess as load that the
                            // remaining connections must balance.
                            ftExcessiveOut -= ftExcessive.TranslateForceAndTorque(c.ContactPointWorldSpace, brick.WorldCenterOfMass) * inverseFactor;
                        }
                    }
                }
            });

            ftExcessive = ftExcessiveOut;
            return requestRecursion;
        }

        /// <summary>
        /// True when another open connection of the brick leads to a brick that has an open
        /// connection besides that one. This makes the load removed from c reachable through a
        /// route that avoids c.
        /// </summary>
        private static bool _IsAnyOpenConnectionToDistributeLoad(SimulatedBrick brick, BrickConnection c)
        {
            var anyUsableOpenConnection = false;
            
            //check if one of the neighbours has an open connection
            brick.DoForAllConnectionsRet((c1, upConnection1) =>
            {
                if (c1.IsOpenConnection && c1 != c)
                {
                    c1.GetMyBrick(!upConnection1).DoForAllConnectionsRet((c2, upConnection2) =>
                    {
                        if (c2.IsOpenConnection && c2 != c1)
                            anyUsableOpenConnection = true;

                        return anyUsableOpenConnection;
                    });
                }

                return anyUsableOpenConnection;
            });

            return anyUsableOpenConnection;
        }

        /// <summary>
        /// Fills a 6×6 matrix taken from DenseMatrixCache with the open connections only. The
        /// accumulate flag is false for the first connection and true afterwards. The count goes
        /// through a local copy because a lambda cannot capture a ref parameter.
        /// </summary>
        private static DenseMatrix _GetSolveForRecursionMatrix(SimulatedBrick brick, PhysicsParameters physicsParams, ref int openConnectionCount)
        {
            var solveMatrixRecursion = DenseMatrixCache.GetFromCache(6, 6);
            var firstOpenConnection = true;

            var openConnectionCountRef = openConnectionCount;
            brick.DoForAllConnections((c, upConnection) =>
            {
                if (!c.IsOpenConnection)
                    return;
                
                c.GetBrickDisplace2CoMForceMatrix(solveMatrixRecursion, physicsParams, upConnection, !firstOpenConnection,true);
                firstOpenConnection = false;
                openConnectionCountRef++;
            });

            openConnectionCount = openConnectionCountRef;
            return solveMatrixRecursion;
        }

        /// <summary>
        /// Clears every recursion flag, then counts the connections not yet computed. The inverse
        /// stiffness matrix is built and inverted only when the cached one is invalid. With no open
        /// connections it is marked valid without being inverted.
        /// </summary>
        internal static int ValidateSolveDisplacementMatrix(SimulatedBrick brick, PhysicsParameters physicsParams)
        {
            var firstOpenConnection = true;
            var openConnectionCount = 0;

            brick.DoForAllConnections((c, upConnection) =>
            {
                c.RecursionFlagExcessiveForce = false;

                //no need to add the stiffness matrix if the force is already computed
                if (c.IsForceAndTorqueComputed) 
                    return;

                if (!brick.isSolveDisplacementMatrixValid)
                    c.GetBrickDisplace2CoMForceMatrix(brick.solveDisplacementMatrix, physicsParams, upConnection, !firstOpenConnection, true);
                
                firstOpenConnection = false;
                openConnectionCount++;
            });

            if (! brick.isSolveDisplacementMatrixValid)
            {
                if (openConnectionCount > 0)
                    brick.solveDisplacementMatrix = (DenseMatrix)brick.solveDisplacementMatrix.Inverse();
                
                brick.isSolveDisplacementMatrixValid = true;
            }

            return openConnectionCount;
        }

        /// <summary>
        /// Builds the stiffness of the open connections other than skipConnection into
        /// matrixResult, passing false as the last argument where the solve paths pass true. It
        /// returns false and clears the matrix when no connection qualifies.
        /// </summary>
        internal static bool ComputeStiffnessMatrix(DenseMatrix matrixResult, SimulatedBrick brick, PhysicsParameters physicsParams, BrickConnection skipConnection)
        {
            var firstOpenConnection = true;

            brick.DoForAllConnections((c, upConnection) =>
            {
                if (c == skipConnection || c.IsForceAndTorqueComputed) 
                    return;
                
                c.GetBrickDisplace2CoMForceMatrix(matrixResult, physicsParams, upConnection, !firstOpenConnection, false);
                firstOpenConnection = false;
            });

            if (firstOpenConnection)
            {
                matrixResult.Clear();
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Extrapolates the iteration: the last delta, limited to the current direction, is scaled
        /// by iterativeSpeedup. Each axis is then capped at maxSpeedup times the current delta.
        /// With delta 0.01, last 0.02, speedup 1 and maxSpeedup 0.5, the ratio 4 cuts 0.02 to
        /// 0.005.
        /// </summary>
        private static Vector3 _ComputeOvershootDelta(Vector3 deltaDisplace, Vector3 lastDisplacementDelta, PhysicsParameters physicsParams)
        {
            //only clamp to same direction is clamping to improve speed of solving
            var clampedDelta = lastDisplacementDelta;
            MRBMathHelper.ClampVector3ToSameDirection(ref clampedDelta, deltaDisplace);

            clampedDelta *= physicsParams.iterativeSpeedup;
            
            //if find a solution too fast then slow down again
            var speedup = clampedDelta.DivideComponentwise(deltaDisplace) / physicsParams.maxSpeedup;
            
            // Only axes pointing the same way give a ratio above 1; a NaN from a zero denominator
            // fails the test and is zeroed below.
            if (speedup.x > 1.0f)
                clampedDelta.x /= speedup.x;
            if (speedup.y > 1.0f)
                clampedDelta.y /= speedup.y;
            if (speedup.z > 1.0f)
                clampedDelta.z /= speedup.z;

            //reset axes that would computed with infinity if not reseted
            if (deltaDisplace.x == 0.0f)
                clampedDelta.x = 0.0f;
            if (deltaDisplace.y == 0.0f)
                clampedDelta.y = 0.0f;
            if (deltaDisplace.z == 0.0f)
                clampedDelta.z = 0.0f;

            return clampedDelta;
        }

        private static void _SolveSingleOpenConnection(Cluster cluster, SimulatedBrick brick, Vector6 forceTorque,
            bool setIsForceAndTorqueComputed)
        {
            // The connection must supply the opposite of the net load, moved from the centre of
            // mass to its contact point.
            forceTorque = -forceTorque;
            
            brick.DoForAllConnections((c, upConnection) =>
            {
                var inverseFactor = c.GetUpInverseFactor(brick);
                
                if (c.IsForceAndTorqueComputed)
                    return;
                
                var ftByConnection = forceTorque.TranslateForceAndTorque(brick.WorldCenterOfMass, c.ContactPointWorldSpace);
                
                c.SetForceTorque(ftByConnection * inverseFactor, setIsForceAndTorqueComputed, upConnection, cluster, false);
            });
        }

        /// <summary>
        /// Reuses the cluster's container. ForcePerConnectionArea orders bricks by linear load per
        /// connection area, smallest first, with ties broken by graph distance. A 1 kg brick with
        /// area 2 (4.9) goes before one with area 1 (9.81). Other modes keep the breadth-first
        /// order from _ComputeGraphDistance.
        /// </summary>
        private static void _AddBricksToSortContainers(Cluster cluster)
        {
            if (cluster.BricksContainer == null)
                cluster.BricksContainer = new BrickSortContainer();
            else
                cluster.BricksContainer.Clear();

            var externalAcceleration = cluster.PhysicsParams.gravity - cluster.LastAcceleration.lin;

            if (cluster.PhysicsParams.graphSortAlgorithm == GraphSortAlgorithm.ForcePerConnectionArea)
            {
                cluster.TempBricksToBeSorted.Sort((a, b) =>
                {
                    var ftA = externalAcceleration * a.Mass + a.CollisionForceTorqueSmoothed.lin;
                    var ftB = externalAcceleration * b.Mass + b.CollisionForceTorqueSmoothed.lin;
                    ftA /= a.totalConnectionArea;
                    ftB /= b.totalConnectionArea;
                    
                    var difference = ftA.magnitude - ftB.magnitude;

                    if (difference == 0.0f)
                        return a.GraphDistanceToAnchor - b.GraphDistanceToAnchor;

                    return difference > 0.0f ? 1 : -1;
                });
                
                cluster.BricksContainer.middleAndBorderSeperate = false;
            }
            else
                cluster.BricksContainer.middleAndBorderSeperate = true;
            
            foreach (var brick in cluster.TempBricksToBeSorted)
                cluster.BricksContainer.AddBrick(brick);

            // Emptied so the graph distance pass must refill it; SolveClusterForces skips
            // re-sorting in this mode anyway.
            if(cluster.PhysicsParams.graphSortAlgorithm == GraphSortAlgorithm.NoBrickSort)
                cluster.TempBricksToBeSorted.Clear();
        }

        /// <summary>
        /// Breadth-first search that sets GraphDistanceToAnchor and appends non-anchor bricks to
        /// TempBricksToBeSorted in visit order. Seeds are the bricks returned by
        /// GetBricksConnectedToAnchors, plus collision bricks in non-static clusters. Visited
        /// bricks and anchors reached as neighbours are not entered again.
        /// </summary>
        private static void _ComputeGraphDistance(Cluster cluster)
        {
            if (cluster.TempBricksToBeSorted == null)
                cluster.TempBricksToBeSorted = new List<SimulatedBrick>(cluster.Bricks.Count);
            else
                cluster.TempBricksToBeSorted.Clear();
            
            var collisionBricks = cluster.clusterType == ClusterType.Static ? null : cluster.collisionBricks;
            var bricks = cluster.Bricks;
            
            List<SimulatedBrick> currentBricks;

            for (var i = 0; i < bricks.Count; i++)
            {
                var brick = bricks[i];
                // -1 marks a brick as unvisited; bricks never reached keep it.
                brick.GraphDistanceToAnchor = -1;
                brick.BrickSolverIndex = 0;
            }

            if (cluster.IsClusterOnlyAnchors)
                return;
            
            currentBricks = cluster.GetBricksConnectedToAnchors();

            if (collisionBricks != null)
            {
                for (var i = 0; i < collisionBricks.Count; i++)
                {
                    var brick = collisionBricks[i];
                    // Collision bricks now in another cluster are skipped.
                    if (brick.Cluster == cluster)
                        if(!currentBricks.Contains(brick))
                            currentBricks.Add(brick);
                }
            }
            
            if (currentBricks.Count == 0)
            {
                if (cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveNaiveOnce && cluster.ClusterSolveCount > 0)
                    Debug.LogWarning("MRBPHysics: _ComputeGraphDistanceFromAnchors: No anchors or collisions!", cluster.Instance);
                
                // Without anchors or collisions, the first brick seeds the search so every brick
                // still gets a distance and a place in the order.
                currentBricks.Add(cluster.Bricks[0]);
            }
            
            foreach (var brick in currentBricks)
                brick.GraphDistanceToAnchor = 0;

            // Each round advances the frontier by one step, and index counts the rounds. A brick's
            // first unvisited neighbour replaces it in place, and further neighbours are appended
            // past count, so new bricks wait for the next round.
            var index = 0;
            while (currentBricks.Count > 0)
            {
                var count = currentBricks.Count;
                for (var c = 0; c < count; c++)
                {
                    var brick = currentBricks[c];

                    if(!brick.IsAnchor)
                        cluster.TempBricksToBeSorted.Add(brick);
               
                    var foundNext = 0;
                    foreach (var upCon in brick.connectionsUp)
                    {
                        var brickNext = upCon.Brick;
                        
                        if (brickNext.GraphDistanceToAnchor >= 0 || brickNext.IsAnchor)
                            continue;
                        
                        if (foundNext == 0)
                            currentBricks[c] = brickNext;
                        else
                            currentBricks.Add(brickNext);
                        
                        brickNext.GraphDistanceToAnchor = index + 1;
                        foundNext++;
                    }
                       
                    foreach (var downCon in brick.connectionsDown)
                    {
                        var brickNext = downCon.ConnectedBrick;
                        
                        if (brickNext.GraphDistanceToAnchor >= 0 || brickNext.IsAnchor) 
                            continue;
                        
                        if (foundNext == 0)
                            currentBricks[c] = brickNext;
                        else
                            currentBricks.Add(brickNext);

                        brickNext.GraphDistanceToAnchor = index + 1;
                        foundNext++;
                    }

                    if (foundNext != 0)
                        continue;
                    
                    // A brick with no new neighbours leaves the frontier. Decrementing c and count
                    // makes the shifted next brick be handled at the same index.
                    currentBricks.RemoveAt(c--);
                    count--;
                }

                index++;
            }
        }
    }
}
