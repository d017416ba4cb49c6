using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra.Single;
using UnityEngine;
using MRBPhysics = ZALVETIA.MRBPhysics;

namespace TelroDex
{
	/// <summary>
	/// Wraps around a <see cref="Brick"/> for a simulation:
	/// * Provides functions which are mandatory for the simulation.
	///		* As of now this is only the <see cref="Cluster"/> behaviour.
	/// * Provides functions which allow the automatic connections computation.
	///		* Since the brick is part of the prefab structure the connections will be computed and allows attachments.
	/// </summary>
	[UnityEngine.SelectionBase]
	public class SimulatedBrick : Brick_Base
	{
		/// <summary>
		/// The cluster the brick belongs to.
		/// </summary>
		public MRBPhysics.Cluster Cluster { get; set; }

		/// <summary>
		/// The bool is true when this brick is the upper side of the connection.
		/// </summary>
		public delegate void BrickConnectionAction(MRBPhysics.BrickConnection c, bool iUpConnection);

		public delegate bool BrickConnectionActionRet(MRBPhysics.BrickConnection c, bool iUpConnection);

		/// <summary>
		/// Execute a given delegate for all down- and up-connections.
		/// The given delegate takes two parameters: First the <see cref="MRBPhysics.BrickConnection"/>, second if this brick is in the up-position of the connection.
		/// This allows to compare combinations of this brick with other brick without referencing them twice in the delegate.
		/// * Example: For contact with other bricks we need to calculate the displacements in all 6 dimensions: Lower, left, right, upper, front, back.
		/// </summary>
		/// <param name="a">The delegate to execute. Parameters: (1) <see cref="MRBPhysics.BrickConnection"/> (2) Is there brick the up-position of the connection? (2) == <c>true</c>: This brick is in the up-position, so the other one in down-position. (2) == <c>false</c>: This brick is in the down-position.</param>
		public void DoForAllConnections(BrickConnectionAction a)
		{
			for (int c = 0; c < connectionsDown.Count; c++)
			{
				a(connectionsDown[c], false);
			}
			for (int c = 0; c < connectionsUp.Count; c++)
			{
				a(connectionsUp[c], true);
			}
		}

		/// <summary>
		/// A true return stops only the loop it is in; the up connections are still visited after a
		/// break in the down ones.
		/// </summary>
		public void DoForAllConnectionsRet(BrickConnectionActionRet a)
		{
			for (int c = 0; c < connectionsDown.Count; c++)
			{
				if (a(connectionsDown[c], false))
				{
					break;
				}
			}
			for (int c = 0; c < connectionsUp.Count; c++)
			{
				if (a(connectionsUp[c], true))
				{
					break;
				}
			}
		}

		[NonSerialized]
		public int brickId;

		/// <summary>
		/// List that has a node in all of its respective bricks.
		/// </summary>
		public LinkedListNode<SimulatedBrick> BrickListNode { get; set; }


		public int GraphDistanceToAnchor { get; set; }

		/// <summary>
		/// Not used currently during collision tests, but might be useful if we want to search for nearest neighbours.
		/// </summary>
		public bool BrickWithCollision { get; set; }

		#region Brick VARIABLES

		public int BrickSolverIndex { get; set; }

		[NonSerialized]
		public List<MRBPhysics.BrickConnection> connectionsDown = new List<MRBPhysics.BrickConnection>(); // all connections below this brick

		[NonSerialized]
		public List<MRBPhysics.BrickConnection> connectionsUp = new List<MRBPhysics.BrickConnection>(); // all connections above this brick

		public Vector3 temp_AngularMomentum { get; set; } // for visualization only

		public Vector3 temp_Momentum { get; set; } // for visualization only

		MRBPhysics.Vector6 collisionForceTorqueLast;

		public MRBPhysics.Vector6 CollisionForceTorqueLast { get { return collisionForceTorqueLast; } set { collisionForceTorqueLast = value; } }

		MRBPhysics.Vector6 collisionForceTorqueSmoothed;

		public MRBPhysics.Vector6 CollisionForceTorqueSmoothed { get { return collisionForceTorqueSmoothed; } set { collisionForceTorqueSmoothed = value; } }

		[NonSerialized]
		public List<Vector2Int> obstructedStudPositions = new List<Vector2Int>();

		#endregion Cluster Brick VARIABLES

		public float Mass
		{
			get
			{
				return BrickConfiguration.Mass;
			}
		}

		public Vector3 WorldCenterOfMass
		{
			get
			{
				return transform.TransformPoint(BrickConfiguration.CenterOfMass);
			}
		}

		public Vector3 LocalCenterOfMass
		{
			get
			{
				return BrickConfiguration.CenterOfMass;
			}
		}

		Matrix4x4 WorldInertiaTensor
		{
			get
			{
				return MRBPhysics.MRBMathHelper.RotateInertiaTensor(BrickConfiguration.InertiaTensor, transform.rotation);
			}
		}

		public Matrix4x4 LocalInertiaTensor
		{
			get
			{
				return BrickConfiguration.InertiaTensor;
			}
		}

		// adjacency data
		public float totalConnectionArea { get; set; }
		/// <summary>
		/// The change from the last solver step, compared against the precision limits to end the
		/// iteration.
		/// </summary>
		public MRBPhysics.Vector6 lastDisplacementDelta { get; set; }
		public MRBPhysics.Vector6 displacement { get; set; }
		public bool isSolveDisplacementMatrixValid { get; set; }
		/// <summary>
		/// Cached 6x6 system, kept until a connection change marks it not valid.
		/// </summary>
		public DenseMatrix solveDisplacementMatrix { get; set; }
		public DenseMatrix displacementResultVector { get; set; }
		public bool precisionReached { get; set; }

		protected override System.Collections.IEnumerable AwakeEx()
		{
			// The base must finish first, since the cache reset below reads the connection lists.
			yield return WaitAll(base.AwakeEx());

			// force and torque
			collisionForceTorqueSmoothed = MRBPhysics.Vector6.zero;
			collisionForceTorqueLast = MRBPhysics.Vector6.zero;

			// displacement
			solveDisplacementMatrix = new DenseMatrix(6, 6);
			displacementResultVector = new DenseMatrix(6, 1);
			isSolveDisplacementMatrixValid = false;
			// Also clears the matrix cache on every connection this brick already has.
			ResetMatrixCache();
		}

		protected override void OnDestroyEx()
		{
			base.OnDestroyEx();
		}

		public UnityEngine.Vector2Int WorldToStudPosition(UnityEngine.Vector3 worldPosition)
		{
			var localPosition = transform.InverseTransformPoint(worldPosition);
			return LocalToStudPosition(localPosition);
		}

		Vector2Int LocalToStudPosition(Vector3 localPosition)
		{
			var studSpaceOrigin = BrickConfiguration.StudSpaceOrigin;
			var gridSize = LegoGrid.gridSize;

			// The small epsilon nudges values sitting exactly on a half step so they round the
			// same way each time.
			var studPosition = new Vector2Int(Mathf.RoundToInt((localPosition.x + Mathf.Epsilon) / gridSize.x) - studSpaceOrigin.x,
																				Mathf.RoundToInt((localPosition.z + Mathf.Epsilon) / gridSize.z) - studSpaceOrigin.z);

			return studPosition;
		}

		public UnityEngine.Vector3 StudToWorldPosition(UnityEngine.Vector2Int studPosition)
		{
			var localPosition = StudToLocalPosition(studPosition);
			return transform.TransformPoint(localPosition);
		}

		Vector3 StudToLocalPosition(Vector2Int studPosition)
		{
			var studSpaceOrigin = BrickConfiguration.StudSpaceOrigin;
			var gridSize = LegoGrid.gridSize;

			// The point returned lies at the brick's top height, where the studs sit.
			return new Vector3((studPosition.x + studSpaceOrigin.x) * gridSize.x, BrickConfiguration.BrickScale.y, (studPosition.y + studSpaceOrigin.z) * gridSize.z);
		}

		public Matrix4x4 GetWorldInertiaTensorRelativeTo(Vector3 worldPos)
		{
			Vector3 relPos = worldPos - WorldCenterOfMass;
			// Shifts the tensor from the center of mass to worldPos by the parallel axis rule,
			// using the brick's own mass.
			return MRBPhysics.MRBMathHelper.TranslateInertiaTensor(WorldInertiaTensor, relPos, Mass);
		}

		/// <summary>
		/// Add a force to this brick.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			Vector3 newForce = force;
			switch (mode)
			{
				case ForceMode.Acceleration:
				// Acceleration and velocity change scale by the whole cluster's mass, not this
				// brick's.
				newForce *= Cluster.Mass;
				break;

				case ForceMode.Impulse:
				// An impulse is spread over one consistent step to become a force; a step of 0.02
				// turns 1 into 50.
				newForce /= ZALVETIA.GameSDK.ConsistentServicesStepper.DeltaTime;
				break;

				case ForceMode.VelocityChange:
				newForce *= (Cluster.Mass / ZALVETIA.GameSDK.ConsistentServicesStepper.DeltaTime);
				break;
			}

			var cf = new MRBPhysics.Cluster.CollisionForce()
			{
				brick = this,
				position = position,
				forceTorque = new MRBPhysics.Vector6(newForce, Vector3.zero)
			};

			Cluster.AddCollisionForce(cf, true);
		}

		public void ResetMatrixCache()
		{
			isSolveDisplacementMatrixValid = false;
			foreach (var c in connectionsDown)
			{
				// Each side is told which end it is: to this brick's lower links, it is the upper
				// side.
				c.ResetMatrixCache(upConnection: false);
			}
			foreach (var c in connectionsUp)
			{
				c.ResetMatrixCache(upConnection: true);
			}
		}

		public Vector3 WorldPos2LocalCoMPos(Vector3 worldPos)
		{
			return transform.InverseTransformPoint(worldPos) - LocalCenterOfMass;
		}

		private DenseMatrix _CreateDiagonalMatrix(int dimensions, float[] diagValue)
		{
			var m = new DenseMatrix(dimensions, dimensions);
			for (int i = 0; i < dimensions; i++)
			{
				m[i, i] = diagValue[i];
			}
			return m;
		}

		/// <summary>
		/// The flag matters since the removed link changes this brick's displacement system.
		/// </summary>
		internal void OnConnectionBreak(MRBPhysics.BrickConnection c, bool upConnection)
		{
			if (upConnection)
			{
				connectionsUp.Remove(c);
			}
			else
			{
				connectionsDown.Remove(c);
			}
			isSolveDisplacementMatrixValid = false;
		}

		/// <summary>
		/// Check whether the convergence has been reached.
		/// </summary>
		public bool IsLastDisplacementBelowPrecisionThreshold(MRBPhysics.PhysicsParameters physicsParams)
		{
			// Both the linear and the rotational change must be at or under their limits.
			return lastDisplacementDelta.lin.magnitude <= physicsParams.minLinearDisplacementForIteration &&
						 lastDisplacementDelta.rot.magnitude <= physicsParams.minRotDisplacementForIteration;
		}
	}
}
