using TelroDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using MathNet.Numerics.LinearAlgebra.Single;
using Matrix = MathNet.Numerics.LinearAlgebra.Matrix<float>;

namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// a connection between two bricks (not in world space, but in brick space)
    /// the connection is between brick / connectedBrick. so a force applied on the connection above "brick" would
    /// have to be negated "below" the connected brick.
    /// </summary>
    [System.Serializable]
    public class BrickConnection
    {
        public bool brick_positiveXTorqueBlocked;
        public bool brick_negativeXTorqueBlocked;
        public bool brick_positiveZTorqueBlocked;
        public bool brick_negativeZTorqueBlocked;
        public bool connectedBrick_positiveXTorqueBlocked;
        public bool connectedBrick_negativeXTorqueBlocked;
        public bool connectedBrick_positiveZTorqueBlocked;
        public bool connectedBrick_negativeZTorqueBlocked;

        private bool _configured;
        private Vector6 _forceTorque;

        public SimulatedBrick Brick { get; private set; }
        public SimulatedBrick ConnectedBrick { get; private set; }
        public Vector3 LocalPosition { get; private set;  }
        public float Area { get; private set; }
        public Vector3 AreaNormal { get; private set; }
        public Vector3 SurfaceSizeXZ { get; private set; }
        public Vector3 ConnectedSurfaceSizeXZ { get; private set; }
        public Vector2 SurfaceMinXZ { get; private set; }
        public Vector2 SurfaceMaxXZ {get; private set;}
        public Vector3 StudCount
        {
            get
            {
                // The number of studs per axis is the surface size in grid units. Y is fixed at 1,
                // so the product x*z is the stud area.
                return new Vector3(SurfaceSizeXZ.x/LegoGrid.gridSize.x, 1, SurfaceSizeXZ.z/LegoGrid.gridSize.z);
            }
        }

        public BrickConnectionData GetConnectionData(bool upConnection)
        {
            return (upConnection) ? upData : downData;
        }

        public (float forceError, float torqueError) IterativeError
        {
            get
            {
                // The error is the distance between the up and down estimates of the same force.
                // Convergence means both sides agree.
                return (Vector3.Distance(downData.iterativeForceTorque.lin, upData.iterativeForceTorque.lin),
                         Vector3.Distance(downData.iterativeForceTorque.rot, upData.iterativeForceTorque.rot)
                        );
                  
            }
        }

        public Vector6 ForceTorque
        {
            set {  _forceTorque = value; }
            get { return _forceTorque; }
        }

        public Vector3 Force { set { _forceTorque.lin = value; } get { return _forceTorque.lin; } }
        public Vector3 Torque { set { _forceTorque.rot = value; } get { return _forceTorque.rot; } }


        public bool Broken { get; private set; }

        public float BreakValue
        {
            get { return Mathf.Max(new float[] { currentBreakValue.force, currentBreakValue.torque, currentBreakValue.posDisplace, currentBreakValue.rotDisplace }); }
        }

        public Vector3 ForceLocalSpace { get { return TransformDirWorld2Local(ForceTorque.lin); } }
        public Vector3 TorqueLocalSpace { get { return TransformDirWorld2Local(ForceTorque.rot); } }

        /// <summary>
        /// the torque reduced by the equivalent moved contact point due to normal forces
        /// </summary>
        public Vector3 ReducedTorqueLocalSpace { get { return _ReduceTorqueByMovingContactPoint(ForceLocalSpace, TorqueLocalSpace); } }

        public bool IsForceAndTorqueComputed { get; set; }
        public bool RecursionFlagExcessiveForce { get; set; }

        /// <summary>
        /// a connection is open when there are no incoming forces to it.
        /// </summary>
        public bool IsOpenConnection
        {
            // A connection stays open until it has received a computed force or has been marked by
            // the excessive-force recursion.
            get { return (!RecursionFlagExcessiveForce && !IsForceAndTorqueComputed); }
        }

        public int ConnectionId { get; private set; }

        public bool Valid
        {
            get { return ConnectedBrick != null && _configured; }
        }

        public Vector3 WorldPosition
        {
            get { return TransformPosLocal2WorldBrick(LocalPosition); }
        }

        public Vector3 ContactPointWorldSpace
        {
            get { return WorldPosition; }
        }

        public bool IsAnchorConnection
        {
            get { return Brick.IsAnchor || ConnectedBrick.IsAnchor; }
        }

        public List<Vector2Int> connectedBrickOccupiedStuds = new List<Vector2Int>();

        private static int connectionCnt = 0;

        public BrickConnection(SimulatedBrick brick, SimulatedBrick connectedBrick)
        {
            // IDs come from a static counter shared by all instances and are never reused.
            ConnectionId = connectionCnt++;
            this.Brick = brick;
            this.ConnectedBrick = connectedBrick;
        }

        public BrickConnectionData upData = new BrickConnectionData();
        public BrickConnectionData downData = new BrickConnectionData();

        public void FinalizeConnection(BrickConnectionHelper connectionHelper)
        {
            LocalPosition = TransformPosWorld2LocalBrick(connectionHelper.InitialPosition);
            Area = connectionHelper.Area;
            AreaNormal = connectionHelper.AreaNormal;
            SurfaceSizeXZ = connectionHelper.GetConnectionSurface();
            // The surface size is mapped into the connected brick's frame. Abs removes the sign
            // flips that rotation causes, and y is dropped.
            ConnectedSurfaceSizeXZ = ConnectedBrick.transform.InverseTransformDirection(Brick.transform.TransformDirection(SurfaceSizeXZ));
            ConnectedSurfaceSizeXZ = new Vector3(Mathf.Abs(ConnectedSurfaceSizeXZ.x), 0, Mathf.Abs(ConnectedSurfaceSizeXZ.z));
            SurfaceMinXZ = connectionHelper.GetConnectionSurfaceMinXZ();
            SurfaceMaxXZ = connectionHelper.GetConnectionSurfaceMaxXZ();

            // Both bricks accumulate this area once per finalize, so calling it twice counts the
            // area twice.
            Brick.totalConnectionArea += Area;
            ConnectedBrick.totalConnectionArea += Area;

            //connectedBrickConnectedStuds
            for (int i=0; i< connectionHelper.worldPoints.Count; i++)
            {
                Vector3 worldP = connectionHelper.worldPoints[i];
                Vector2Int connectedStud = ConnectedBrick.WorldToStudPosition(worldP);
                // Points outside the connected brick's stud grid are skipped with a warning, so
                // the occupied stud list may be shorter than worldPoints.
                if (
                    (connectedStud.x < 0 || connectedStud.y < 0) ||
                    (connectedStud.x >= ConnectedBrick.BrickConfiguration.BrickSize.x || connectedStud.y >= ConnectedBrick.BrickConfiguration.BrickSize.z)
                    )
                {
                    Debug.LogWarning("Invalid stud pos in connection " + connectedStud);
                    continue;
                }

                connectedBrickOccupiedStuds.Add(connectedStud);
            }
            _configured = true;
        }


        public Vector3 TransformDirWorld2Local(Vector3 forceOrTorque)
        {
            return Brick.transform.InverseTransformDirection(forceOrTorque);
        }

        public Vector3 TransformDirLocal2World(Vector3 forceOrTorque)
        {
            return Brick.transform.TransformDirection(forceOrTorque);
        }

        private Vector3 TransformPosWorld2LocalBrick(Vector3 pos)
        {
            return Brick.transform.InverseTransformPoint(pos);
        }

        private Vector3 TransformPosWorld2LocalConnection(Vector3 pos)
        {
            return Brick.transform.InverseTransformPoint(pos) - LocalPosition;
        }

        private Vector3 TransformPosLocal2WorldBrick(Vector3 pos)
        {
            return Brick.transform.TransformPoint(pos);
        }

        private Vector3 TransformPosLocal2WorldConnectedBrick(Vector3 pos)
        {
            return ConnectedBrick.transform.TransformPoint(pos);
        }

        public void Break()
        {
            Broken = true;
            // The flag is set first, and both bricks are notified with opposite up flags so each
            // removes the link from its own side.
            Brick.OnConnectionBreak(this, false);
            ConnectedBrick.OnConnectionBreak(this, true);
            ResetMatrixCache();
            ResetIterativeData();
        }

        public void ResetIterativeData()
        {
            upData.ResetIterativeData();
            downData.ResetIterativeData();
        }

        public void ResetMatrixCache()
        {
            upData.ResetMatrices();
            downData.ResetMatrices();
        }

        public void ResetMatrixCache(bool upConnection)
        {
            var conData = GetConnectionData(upConnection);
            conData.ResetMatrices();
        }

        public void GetBrickDisplace2CoMForceMatrix(DenseMatrix matrixResult, PhysicsParameters physicsParams, bool upConnection, bool addToMatrix, bool computeAdjusted)
        {
            var conData = GetConnectionData(upConnection);
            if (conData.brickDisplace2CoMForce == null)
            {
                _ComputeConnectionMatrices(physicsParams, upConnection, computeAdjusted);
            }
            if (addToMatrix)
            {
                DenseMatrixHelper.AddInplace(matrixResult, conData.brickDisplace2CoMForce);
            }
            else
            {
                conData.brickDisplace2CoMForce.CopyTo(matrixResult);
            }
        }

        public Vector3 GetContactRadius(bool upConnection)
        {
            if (!upConnection)
                return Brick.WorldPos2LocalCoMPos(ContactPointWorldSpace);
            else
                return ConnectedBrick.WorldPos2LocalCoMPos(ContactPointWorldSpace);
        }
           

        private Vector3 _GetNaturalForceDistributionLinearSpringVector(PhysicsParameters physicsParams, bool upConnection)
        {
            float c = _GetNaturalForceDistributionLinearSpringConstant(physicsParams, upConnection);
            return new Vector3(c, c, c);
        }

        private float _GetNaturalForceDistributionLinearSpringConstant(PhysicsParameters physicsParams, bool upConnection)
        {
            Vector3 surface = (upConnection) ? ConnectedSurfaceSizeXZ : SurfaceSizeXZ;
            return -physicsParams.materialPushPullStiffness * surface.x * surface.z;
        }

        private Vector3 _GetNaturalForceDistributionRotationalSpringVector(PhysicsParameters physicsParams, bool upConnection)
        {
            Vector3 surface = (upConnection) ? ConnectedSurfaceSizeXZ : SurfaceSizeXZ;
            var f = new Vector3(-MRBMathHelper.ComputeMaximumOrthogonalTorqueForRectangularConnection(surface.z, surface.x) * physicsParams.materialRotationStiffness,
                                -MRBMathHelper.ComputeMaximumParallelTorqueForRectangularConnection(surface.z, surface.x) * physicsParams.materialRotationStiffness,
                                -MRBMathHelper.ComputeMaximumOrthogonalTorqueForRectangularConnection(surface.x, surface.z) * physicsParams.materialRotationStiffness);
            return f;
        }

        private DenseMatrix _GetNaturalForceDistributionLinearSpringMatrix(PhysicsParameters physicsParams, bool upConnection)
        {
            return DenseMatrixHelper.CreateDiagonalFromVector(_GetNaturalForceDistributionLinearSpringVector(physicsParams, upConnection));
        }

        

        /// <summary>
        /// ft assumed to be in world space but oriented in brick space
        /// </summary>
        public void SetForceTorque(Vector6 ft, bool setIsForceAndTorqueComputed, bool upConnection, Cluster cluster, bool addForceTorque)
        {
            bool iterative = cluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively;

            if (setIsForceAndTorqueComputed)
            {
                //write to both (if you write up =true, you must compute up connections too!)
                if (addForceTorque)
                {
                    ForceTorque = ForceTorque + ft;
                }
                else
                {
                    ForceTorque = ft;
                }

                if(iterative)
                {
                    upData.iterativeForceTorque = ForceTorque;
                    downData.iterativeForceTorque = ForceTorque;
                }
                
                IsForceAndTorqueComputed = true;
            }
            else
            {
                if (iterative)
                {
                    var myData = GetConnectionData(upConnection);
                    var otherData = GetConnectionData(!upConnection);
                    if (addForceTorque)
                    {
                        myData.iterativeForceTorque = myData.iterativeForceTorque + ft;
                    }
                    else
                    {
                        // Without adding, the value is this side's force plus whatever the
                        // neighbour transfers. That neighbour term depends on whether the other
                        // brick has reached precision.
                        myData.iterativeForceTorque = ft + GetForceTransferredByNeighbour(upConnection);
                    }
                }
            }
        }


        public Vector6 GetForceTransferredByNeighbour(bool upConnection)
        {
            // When the other side's brick has converged, this side's own previous value is reused
            // instead of the other side's.
            var otherSideConverged = GetMyBrick(!upConnection).precisionReached;
            if(otherSideConverged)
            {
                return GetConnectionData(upConnection).iterativeForceTorque;
            }
            else
            {
                return GetConnectionData(!upConnection).iterativeForceTorque;
            }
        }

        /// <summary>
        /// ft assumed to be in world space but oriented in brick space
        /// </summary>
        public bool SetForceTorqueAndComputeExcessive(Vector6 ft, bool setIsForceAndTorqueComputed, bool upConnection, Cluster cluster, out Vector6 ftExcessive, bool addForceTorque, bool checkExcessive)
        {
            SetForceTorque(ft, setIsForceAndTorqueComputed, upConnection, cluster, addForceTorque);

            ftExcessive = Vector6.zero;

            PhysicsParameters pp = cluster.PhysicsParams;

            Vector6 localFT;
            Vector6 worldFT;

            if(pp.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively)
            {
                worldFT = GetConnectionData(upConnection).iterativeForceTorque;
                localFT.lin = TransformDirWorld2Local(worldFT.lin);
                localFT.rot = TransformDirWorld2Local(worldFT.rot);
            }
            else
            {
                localFT.lin = ForceLocalSpace;
                // In the closed-form path, the torque is first reduced by moving the contact
                // point, unlike the iterative path, which uses the raw iterative torque.
                localFT.rot = ReducedTorqueLocalSpace; // makes strong bricks broken with high torque!! inspect in playground scene
                worldFT = ForceTorque;
            }

            // When checkExcessive is false, the force is still stored and only the excess
            // computation is skipped.
            if (!checkExcessive)
                return false;

            bool excessive = false;

            if (pp.tryToSolveExcessiveForceRecursively)
            {
                float forceBreakValue = IsBrokenByForce(localFT.lin, cluster.PhysicsParams);

                if (forceBreakValue > 1)
                {
                    // we have a force issue, that force always is orthogonal to the contact surface
                    // create an excessive force out of it
                    var force = Vector3.Project(worldFT.lin, Brick.transform.up);
                    // Only the overload share is passed on. For example, forceBreakValue=1.5 gives (1.5-1)/1.5
                    // = 1/3 of the normal force as excessive, leaving exactly the break limit in
                    // the connection.
                    ftExcessive.lin = (force * (forceBreakValue - 1)/forceBreakValue);
                    excessive = true;
                }
            }

            if (pp.tryToSolveExcessiveTorqueRecursively)
            {
                float torqueBreakValue = IsBrokenByTorque(localFT.rot, cluster.PhysicsParams);

                if (torqueBreakValue > 1)
                {
                    // The excessive torque keeps only its X/Z part in world space. Yaw around the
                    // brick's up axis is not passed on.
                    var torque = Vector3.ProjectOnPlane(worldFT.rot, Brick.transform.up);
                    ftExcessive.rot = (torque * (torqueBreakValue - 1) / torqueBreakValue);
                    excessive = true;
                }
            }
            return excessive;
        }

        /// <summary>
        /// how "broken" is this connection by the displacement/ rotation caused by external forces?
        /// we don't differ between upper or lower part. the CoM is implicitly used.
        /// Values larger than 1 mean broken.
        /// </summary>
        public float IsBrokenByPositionDisplacement(PhysicsParameters physicsParams)
        {
            float displace = Mathf.Max(upData.GetPositionDisplacementBreakValue(physicsParams), downData.GetPositionDisplacementBreakValue(physicsParams));

            if (physicsParams.debugLogWouldBreakConnection && displace > 1)
                LogConnectionBreak(displace, "too much position displacement");

            return displace;
        }

        /// <summary>
        /// how "broken" is this connection by the displacement/ rotation caused by external forces?
        /// we don't differ between upper or lower part. the CoM is implicitly used.
        /// Values larger than 1 mean broken.
        /// </summary>
        public float IsBrokenByRotationDisplacement(PhysicsParameters physicsParams)
        {
            float displace = Mathf.Max(upData.GetRotationDisplacementBreakValue(physicsParams), downData.GetRotationDisplacementBreakValue(physicsParams));

            if (physicsParams.debugLogWouldBreakConnection && displace > 1)
                LogConnectionBreak(displace, "too much rotation displacement");

            return displace;
        }

        /// <summary>
        /// how "broken" is this connection? Values larger than 1 mean broken.
        /// </summary>
        public float IsBrokenByForce(PhysicsParameters physicsParams)
        {
            return IsBrokenByForce(ForceLocalSpace, physicsParams);
        }


        /// <summary>
        /// how "broken" is this connection? Values larger than 1 mean broken.
        /// assumes a local space force
        /// </summary>
        public float IsBrokenByForce(Vector3 localPressure, PhysicsParameters physicsParams)
        {
            //normal is always the area normal
            float normalForce = Vector3.Dot(localPressure, AreaNormal);

            float brokenByForce = 0.0f;

            //force along the normal of the connection region
            float normalPressure;

            var threshold = 1 + physicsParams.breakThresholdTolerance;

            //only check break by negative pressure if the value is larger than 0
            if (physicsParams.breakPressureNegative > 0)
            {
                // Only pulling apart counts. A positive normal force (pushing together) gives a
                // negative value, which the max with 0 discards. For example, a pull of -5 with
                // breakPressureNegative*Area = 4 gives 1.25, which breaks.
                normalPressure = -normalForce / (physicsParams.breakPressureNegative * Area);
                brokenByForce = Mathf.Max(brokenByForce, normalPressure);


                if (physicsParams.debugLogWouldBreakConnection && normalPressure > threshold)
                    LogConnectionBreak(normalPressure, "too much negative pressure");
            }

            return brokenByForce;
        }

        void LogConnectionBreak(float breakV, string reason)
        {
            Debug.Log(string.Format("Connection would break because of {0}: {1}", reason, breakV), Brick.gameObject);
            Debug.Log($"--- Connection with: {ConnectedBrick.gameObject}", ConnectedBrick.gameObject);
        }

        /// <summary>
        /// how "broken" is this connection? Values larger than 1 mean broken.
        /// </summary>
        public float IsBrokenByTorque(PhysicsParameters physicsParams)
        {
            return IsBrokenByTorque(ReducedTorqueLocalSpace, physicsParams);
        }

        /// <summary>
        /// how "broken" is this connection? Values larger than 1 mean broken.
        /// </summary>
        public float IsBrokenByTorque(Vector3 torqueLocal, PhysicsParameters physicsParams)
        {
            //only check break by torque if the value is larger than 0
            if (physicsParams.breakTorquePerArea <= 0)
            {
                return 0.0f;
            }
            // The hold torque grows linearly with contact area. The surface term below adds
            // resistance that grows with the patch edge lengths.
            var holdTorque = physicsParams.breakTorquePerArea * Area;

            // Yaw is zeroed before the X/Z checks, so the 1x1 yaw check below always sees 0 from
            // this copy of the torque.
            torqueLocal.y = 0;

            //we don't check y-torque, brick's can't be broken by yaw currently

            //a torque generated by a force against an anchored adjacent brick on either side gets divided by the breakTorqueMultiplyerForAdjacentBricks constant,
            //making the connection more stable in this direction)
            if ((brick_negativeXTorqueBlocked || connectedBrick_positiveXTorqueBlocked) && torqueLocal.x < 0 ||
                (brick_positiveXTorqueBlocked || connectedBrick_negativeXTorqueBlocked) && torqueLocal.x > 0)
            {
                // A multiplier of 1 has no effect, values above 1 strengthen the connection, and 0
                // gives infinity.
                torqueLocal.x /= physicsParams.breakTorqueMultiplyerForAdjacentBricks;
            }
            if ((brick_negativeZTorqueBlocked || connectedBrick_positiveZTorqueBlocked) && torqueLocal.z < 0 ||
                (brick_positiveZTorqueBlocked || connectedBrick_negativeZTorqueBlocked) && torqueLocal.z > 0)
            {
                torqueLocal.z /= physicsParams.breakTorqueMultiplyerForAdjacentBricks;
            }

            float torqueX = Mathf.Abs(torqueLocal.x);
            float torqueZ = Mathf.Abs(torqueLocal.z);

            //half a roll of nets can hold around 1 Nm. and usually that's the maximum torque the connection surface can withstand.
            //The dimension of the connection only translates into a factor
            //and we don't want to define maximum torque values in arbitrary units, so we define our torque threshold as:
            //X Nm held per square-meter of connection (where X is a PARAMETER that will be determined by physics tests).

            // the surface is twice as capable to withstand torque if the opposite adjacent connected brick is anchored

            //add an additional resistance by including the moment of a force equal to the holdTorque generated by a rectangular surface and applied to the rectangle's long edges (highest possible torque generated)
            var surfaceHoldingTorques = _GetHoldTorqueGeneratedBySurface(physicsParams); //x is the torque around x and so on...

            //broken value computed here
            var brokenTorqueX = torqueX / (holdTorque + surfaceHoldingTorques.x);
            var brokenTorqueZ = torqueZ / (holdTorque + surfaceHoldingTorques.z);

            //special case for 1x1 brick, here we also break the connection if a torque around y is too strong
            float brokenTorqueY = 0;

            var studCount = StudCount;
            // The stud count is rounded because the surface size divided by the grid size is a
            // float. For example, 0.008/0.008 may not be exactly 1.
            if (Mathf.RoundToInt(studCount.x * studCount.z) == 1) 
            {
                brokenTorqueY = Mathf.Abs(torqueLocal.y) / holdTorque; // the surface holding torques can not be applied to yaw
            }

            var brokenByTorque = Mathf.Max(new float[] { brokenTorqueX, brokenTorqueY, brokenTorqueZ });

            if (physicsParams.debugLogWouldBreakConnection && brokenByTorque > 1)
                LogConnectionBreak(brokenByTorque, "too much torque");

            return brokenByTorque;
        }

        Vector3 _GetHoldTorqueGeneratedBySurface(PhysicsParameters physicsParams)
        {
            var surface = SurfaceSizeXZ;
            var f = new Vector3(MRBMathHelper.ComputeMaximumOrthogonalTorqueForRectangularConnection(surface.z, surface.x) * physicsParams.breakTorque2PerArea,
                                0,
                                MRBMathHelper.ComputeMaximumOrthogonalTorqueForRectangularConnection(surface.x, surface.z) * physicsParams.breakTorque2PerArea);
            return f;
        }

        void _ComputeConnectionMatrices(PhysicsParameters physicsParams, bool upConnection, bool computeAdjusted)
        {
            float linConst = _GetNaturalForceDistributionLinearSpringConstant(physicsParams, upConnection);
            // All spring constants are negative (restoring). The same constant is used on all
            // three axes, so pushing and shearing are equally stiff.
            var KD = DenseMatrix.CreateDiagonal(3,3, linConst); // linear matrix K is diagonal with same constant in each direction

            var rotConstV = _GetNaturalForceDistributionRotationalSpringVector(physicsParams, upConnection);
            var KR = DenseMatrixHelper.CreateDiagonalFromVector(rotConstV); // rotational matrix is diagonal

            SimulatedBrick connectedBrick, myBrick;

            // The "up" side computes from the connected brick's point of view. "My" brick is the
            // one whose displacement drives the forces.
            if (upConnection)
            {
                connectedBrick = ConnectedBrick;
                myBrick = this.Brick;
            }
            else
            {
                connectedBrick = this.Brick;
                myBrick = ConnectedBrick;
            }


            var myConnData = GetConnectionData(upConnection);
            myConnData.linSpringConstant = linConst;
            myConnData.rotSpringConstant = rotConstV;

            // The full component needs the iterative solver and neighbour inclusion, and is
            // skipped if this side's brick is an anchor, since an anchor does not move in
            // response.
            bool computeFullComponent = computeAdjusted && 
                                        physicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively &&  //self feedback for other component is only supported in iterative mode.
                                        physicsParams.includeNeighbourBricksWhenSolving &&
                                        !myBrick.IsAnchor; //other end is not anchored

            bool changed = false;
            if (computeFullComponent)
            {
                // The "changed" flag gates the full formulation. If the neighbour stiffness is
                // unchanged, the simplified branch below runs instead, even when the full
                // component was requested.
                changed = ClusterForceSolver.ComputeStiffnessMatrix(tmpMatrix6x6_otherS, myBrick, physicsParams, this);
            }

            //A is the skew symmetric of r
            GetRadiusCrossMatrix(tmpMatrix3x3_A, upConnection);

            tmpMatrix3x3_A.Multiply(linConst, tmpMatrix3x3_KA);
            // The lower-left block A*K turns the linear spring force at the contact radius into
            // torque about the CoM. The upper-right block is zero because rotation does not
            // produce linear force here.
            myConnData.brickDisplace2ConnectionForceWithoutNeighbour = DenseMatrixHelper.Create6x6From3x3(KD, tmpMatrix3x3_Zero, tmpMatrix3x3_KA, KR); //dependency of movement error to reaction forces

            if (computeFullComponent && changed)
            {
                //full formulation
                DenseMatrixHelper.Set6x6TransformMatrix(tmpMatrix6x6_T, myBrick.transform, connectedBrick.transform);


                var otherConData = GetConnectionData(!upConnection);
                GetRadiusCrossMatrix(tmpMatrix3x3_otherA, !upConnection);


                DenseMatrixHelper.Set6x6From3x3(tmpMatrix6x6_D, tmpMatrix3x3_Id, tmpMatrix3x3_Zero, tmpMatrix3x3_A, tmpMatrix3x3_Id);
                DenseMatrixHelper.Set6x6From3x3(tmpMatrix6x6_otherD, tmpMatrix3x3_Id, tmpMatrix3x3_Zero, tmpMatrix3x3_otherA, tmpMatrix3x3_Id);

                DenseMatrixHelper.Set6x6From3x3(tmpMatrix6x6_F, KD, tmpMatrix3x3_Zero, tmpMatrix3x3_Zero, KR);
                DenseMatrixHelper.Set6x6From3x3(tmpMatrix6x6_G, tmpMatrix3x3_Id, -tmpMatrix3x3_A, tmpMatrix3x3_Zero, tmpMatrix3x3_Id);
                DenseMatrixHelper.Set6x6From3x3(tmpMatrix6x6_otherG, tmpMatrix3x3_Id, -tmpMatrix3x3_otherA, tmpMatrix3x3_Zero, tmpMatrix3x3_Id);

                // Full formulation: forces leaving this brick reach the neighbour through T and G,
                // and the neighbour's stiffness S feeds back. H = I - T*D'*(S + J*T*D')^-1 * J
                // scales F, giving the adjusted connection stiffness Fadj.
                DenseMatrixHelper.MultiplyTransposedSimple(tmpMatrix6x6_otherG, tmpMatrix6x6_T, tmpMatrix6x6_1); //G' * T'
                DenseMatrixHelper.MultiplySimple(tmpMatrix6x6_1, tmpMatrix6x6_F, tmpMatrix6x6_J); //J = G' * T' * F

                DenseMatrixHelper.MultiplySimple(tmpMatrix6x6_J, tmpMatrix6x6_T, tmpMatrix6x6_1); //J*T
                DenseMatrixHelper.MultiplySimple(tmpMatrix6x6_1, tmpMatrix6x6_otherD, tmpMatrix6x6_2); //J*T*D'
                ((Matrix)tmpMatrix6x6_2).Add(tmpMatrix6x6_otherS, tmpMatrix6x6_1); //K + J*T*D'
                ((Matrix)tmpMatrix6x6_1).Inverse().Multiply(tmpMatrix6x6_J, tmpMatrix6x6_2);

                DenseMatrixHelper.MultiplySimple(tmpMatrix6x6_otherD, tmpMatrix6x6_2, tmpMatrix6x6_1);
                DenseMatrixHelper.MultiplySimple(tmpMatrix6x6_T, tmpMatrix6x6_1, tmpMatrix6x6_2);
                ((Matrix)tmpMatrix6x6_Id).Subtract(tmpMatrix6x6_2, tmpMatrix6x6_H);
                DenseMatrixHelper.MultiplySimple(tmpMatrix6x6_F, tmpMatrix6x6_H, tmpMatrix6x6_Fadj);

                // The result is cached in the per-side data until ResetMatrixCache or Break clears
                // it. Every input that feeds it (spring constants, contact radius, transforms,
                // neighbour stiffness) must be unchanged, or the cache must be reset first.
                myConnData.brickDisplace2ConnectionForce = tmpMatrix6x6_Fadj * tmpMatrix6x6_D; //if no update has to be done, we can cache this, since the matrices usually do not change over time
                myConnData.brickDisplace2CoMForce = tmpMatrix6x6_G * myConnData.brickDisplace2ConnectionForce;
            }
            else
            {
                //simplified formulation as proposed by the autors
                tmpMatrix3x3_A.Multiply(tmpMatrix3x3_KA, tmpMatrix3x3_AKA);
                KR.Subtract(tmpMatrix3x3_AKA, tmpMatrix3x3_CminusAKA);
                myConnData.brickDisplace2CoMForce = DenseMatrixHelper.Create6x6From3x3(KD, -tmpMatrix3x3_A * KD, tmpMatrix3x3_KA, tmpMatrix3x3_CminusAKA);
                // Without neighbour feedback, the connection force comes only from this brick's
                // displacement, as if the other side were anchored.
                myConnData.brickDisplace2ConnectionForce = myConnData.brickDisplace2ConnectionForceWithoutNeighbour;//same as this brick is anchored in the other component (anchored case)
            }
        }

        //matrix rep for cross product with vector r
        private void GetRadiusCrossMatrix(DenseMatrix m, bool upConnection, bool inverseRadius = false)
        {
            var r = GetContactRadius(upConnection);

            if (inverseRadius)
            {
                r = -r;
            }

            // Row-major skew-symmetric matrix [r]x, so that m*v equals r x v. For example,
            // r=(1,0,0) maps v=(0,1,0) to (0,0,1).
            DenseMatrixHelper.Set3x3(m, 0, -r.z, r.y, r.z, 0, -r.x, -r.y, r.x, 0);
        }

        private float _DenseVectorDot(DenseMatrix v, DenseMatrix w)
        {
            var count = ((Matrix)v).RowCount;
            float ret = 0;

            for(int i=0; i< count; i++)
            {
                ret += ((Matrix)v)[i, 0] * ((Matrix)w)[i, 0];
            }
            return ret;
        }

        /// <summary>
        /// get the force and torque stored in the connection (is assumed to already be a solved natural distribution
        /// at the specified interface) with the new displacement delta.
        /// </summary>
        public Vector6 GetForceTorqueFromSolvedNaturalDistribution(PhysicsParameters physicsParams, DenseMatrix displacementDelta, bool upConnection, bool withNeighbour)
        {
            var connData = GetConnectionData(upConnection);
            var fd = withNeighbour ? connData.brickDisplace2ConnectionForce : connData.brickDisplace2ConnectionForceWithoutNeighbour;
            if(fd == null)
            {
                Debug.LogError("Internal error: FD == null");
                return Vector6.zero;
            }
            DenseMatrixHelper.MultiplySimple(fd, displacementDelta, tmp_forceTorque);

            var forceTorqueArr = tmp_forceTorque.Values;
            Vector6 result;
            if (upConnection)
            {
                // The up side sees the connection from the other brick, so the force and torque
                // are negated before being transformed out of that brick's space.
                result = new Vector6(-forceTorqueArr[0], -forceTorqueArr[1], -forceTorqueArr[2], -forceTorqueArr[3], -forceTorqueArr[4], -forceTorqueArr[5]);
            }
            else
            {
                result = new Vector6(forceTorqueArr[0], forceTorqueArr[1], forceTorqueArr[2], forceTorqueArr[3], forceTorqueArr[4], forceTorqueArr[5]);
            }

            // The result is in the local frame of the side's own brick and is rotated back into
            // world space.
            var localTo = upConnection ? ConnectedBrick.transform : Brick.transform;
            return result.TransformDirection(localTo);
        }

        //the resulting torque for a force applied at a real position, is as if it was applied directly to the touching surface (contact point for a rigid body!)
        //this function calculates the effective torque performed by an applied force when the force is moved to the contact point
        //assumes a local space force and torque
        private Vector3 _ReduceTorqueByMovingContactPoint(Vector3 forceLocalSpace, Vector3 torqueLocalSpace)
        {
            //calculate equivalent torque impact of translating the unit's center of mass into the center of the touching surface
            var yComponent = forceLocalSpace.y;

            // Moving a normal force Fy to the edge of the contact patch gives a lever arm of half
            // the patch size. For example, Fy=10 on a patch with z=0.016 gives 10*0.016*0.5 = 0.08
            // subtracted from |torque x|.
            float trans_t_x = Mathf.Abs(yComponent * SurfaceSizeXZ.z) * 0.5f;
            float trans_t_z = Mathf.Abs(yComponent * SurfaceSizeXZ.x) * 0.5f;

            float torqueX = Mathf.Abs(torqueLocalSpace.x);
            float torqueZ = Mathf.Abs(torqueLocalSpace.z);

            // The magnitude is clamped at zero so the offset only removes torque and never flips
            // its sign.
            torqueLocalSpace.x = Mathf.Sign(torqueLocalSpace.x) * Mathf.Max(torqueX - trans_t_x, 0);
            torqueLocalSpace.z = Mathf.Sign(torqueLocalSpace.z) * Mathf.Max(torqueZ - trans_t_z, 0);

            return torqueLocalSpace;
        }

        public bool IsIterativeErrorTooHigh(PhysicsParameters physicsParams)
        {
            var currentError = IterativeError;
            return (currentError.forceError >= physicsParams.minForceErrorForIteration ||
                    currentError.torqueError >= physicsParams.minTorqueErrorForIteration
                    );
        }

        public SimulatedBrick GetMyBrick(bool upConnection)
        {
            return (upConnection) ? ConnectedBrick : Brick;
        }

        public bool IsUpConnection(SimulatedBrick brick)
        {
            return brick == ConnectedBrick;
        }

        public float GetUpInverseFactor(SimulatedBrick brick)
        {
            return (brick == ConnectedBrick) ? -1 : 1;
        }

        /// <summary>
        /// in both cases: iterative and closed form solve, this is called after the solver pass is done.
        /// </summary>
        public void ComputeBreakValues(Cluster solvedCluster)
        {
            PhysicsParameters pp = solvedCluster.PhysicsParams;
            bool iterative = solvedCluster.PhysicsParams.forceSolveAlgorithm == ForceSolveAlgorithm.SolveIteratively;

            // The previous value must be saved before anything else, since both early returns
            // overwrite the current value with zeros.
            previousBreakValue = currentBreakValue;

            var result = new BreakValueData();

            // In closed form, an uncomputed connection is treated as unloaded. An error is logged
            // only if no collision in the cluster explains the missing forces.
            if (!iterative && !IsForceAndTorqueComputed)
            {
                if (Brick.BrickWithCollision)
                {
                    currentBreakValue = result;
                    return;
                }

                if (!solvedCluster.AnyUnresolvedCollision)
                {
                    Debug.LogError("MRBPHysics: _IsConnectionBroken algorithm error: forces not computed!", Brick.gameObject);
                }
                currentBreakValue = result;
                return;
            }

            currentBreakValue.force = IsBrokenByForce(pp);
            currentBreakValue.torque = IsBrokenByTorque(pp);
            currentBreakValue.posDisplace = IsBrokenByPositionDisplacement(pp);
            currentBreakValue.rotDisplace = IsBrokenByRotationDisplacement(pp);
            var threshold = 1 + pp.breakThresholdTolerance;
            if (iterative)
            {
                // The iterative mode requires the overload on two consecutive passes, so a single
                // noisy iteration does not break the connection. Displacement uses 1 without
                // tolerance.
                WouldBreak =
                    (currentBreakValue.force > threshold && previousBreakValue.force > threshold) ||
                    (currentBreakValue.torque > threshold && previousBreakValue.torque > threshold) ||
                    (currentBreakValue.posDisplace > 1 && previousBreakValue.posDisplace > 1) ||
                    (currentBreakValue.rotDisplace > 1 && previousBreakValue.rotDisplace > 1);
            }
            else
            {
                WouldBreak = (currentBreakValue.force > threshold || currentBreakValue.torque > threshold);
            }
        }

        public bool WouldBreak { get; private set; }

        public BreakValueData currentBreakValue;
        public BreakValueData previousBreakValue;

        public struct BreakValueData
        {
            public float force;
            public float torque;
            public float posDisplace;
            public float rotDisplace;
        }

        int ComputeIntHash(int x)
        {
            x = (((x >> 16) ^ x) * 0x45d9f3b);
            x = (((x >> 16) ^ x) * 0x45d9f3b);
            x = ((x >> 16) ^ x);
            return x;
        }

        public int ConnectionHash
        {
            get {
                // XOR makes the hash independent of order, so swapping the two bricks gives the
                // same value. A brick linked to itself hashes to 0.
                return ComputeIntHash(Brick.brickId) ^ ComputeIntHash(ConnectedBrick.brickId);
            }
        }

        /// <summary>
        /// These scratch matrices are static and shared by every connection. Matrix computation
        /// must therefore stay single-threaded and non-reentrant. Results that must persist are
        /// written to freshly allocated matrices (operator * or Create6x6From3x3), never to these
        /// buffers.
        /// </summary>
        private static DenseMatrix tmpMatrix3x3_A = new DenseMatrix(3, 3);
        private static DenseMatrix tmpMatrix3x3_otherA = new DenseMatrix(3, 3);
        private static DenseMatrix tmpMatrix3x3_KA = new DenseMatrix(3, 3);
        private static DenseMatrix tmpMatrix3x3_CminusAKA = new DenseMatrix(3, 3);
        private static DenseMatrix tmpMatrix3x3_AKA = new DenseMatrix(3, 3);
        private static DenseMatrix tmpMatrix3x3_Zero = new DenseMatrix(3, 3);
        private static DenseMatrix tmpMatrix3x3_Id = DenseMatrix.CreateIdentity(3);
        //temporary matrices for all the intermediate results of the (iterative) solution.
        private static DenseMatrix tmpMatrix6x6_otherD = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_D = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_F = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_Fadj = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_otherG = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_G = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_H = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_J = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_Id = DenseMatrix.CreateIdentity(6);
        private static DenseMatrix tmpMatrix6x6_1 = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_2 = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_T = new DenseMatrix(6, 6);
        private static DenseMatrix tmpMatrix6x6_otherS = new DenseMatrix(6, 6);

        /// <summary>
        /// This shared output buffer is overwritten on every call to
        /// GetForceTorqueFromSolvedNaturalDistribution. Its values are copied into a Vector6 before
        /// returning.
        /// </summary>
        private static DenseMatrix tmp_forceTorque = new DenseMatrix(6, 1);
    }
}
