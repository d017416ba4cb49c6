/*
 * Groups simulated bricks into one rigid body: the bricks are parented under a GameObject, and
 * their masses and inertias are summed by a RigidbodyClusterer, which FinalizeCluster then writes
 * onto that object's Rigidbody. The expected order is construction, SetInstance, AddBrickToCluster
 * for each brick, then FinalizeCluster. FinalizeCluster also picks the cluster type from the
 * Anchors list. During each physics frame, collisions go into unresolvedCollisions through
 * AddCollision or AddCollisionForce. ComputeClusterAcceleration then produces a six-component
 * acceleration, and FinishPhysicsFrame clears the collisions and saves the velocities that the
 * next frame differences against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.ConsistentPhysics;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
	public class Cluster
	{
		/// <summary>
		/// Shared by every Cluster and incremented once per construction to hand out ClusterId
		/// values; nothing here resets it.
		/// </summary>
		static private int   clusterCount;
		private       GameObject instance;
		private       Rigidbody  rigidbody;
		public GameObject Instance
		{
			get { return instance; }
		}
		public Rigidbody Rigidbody
		{
			get { return rigidbody; }
		}
		public  int              ClusterSolveCount       { get; set; }
		public  int              ClusterBrickSolveCount  { get; set; }
		private ClusterType      _clusterType;

		public ClusterType clusterType
		{
			get { return _clusterType; }
			set
			{
				_clusterType = value;
				// The setter reads Rigidbody, so SetInstance must run before any type is assigned;
				// static types make the body kinematic.
				Rigidbody.isKinematic = IsStaticCluster;
			}
		}
		public bool IsStaticCluster
		{
			get
			{
				// StaticAnchor and KinematicallyMoved count as static, the other two listed types
				// do not, and any other value throws.
				switch (_clusterType)
				{
					case ClusterType.StaticAnchor:
						return true;
					case ClusterType.KinematicallyMoved:
						return true;
					case ClusterType.ConnectedToOtherRigidbody:
						return false;
					case ClusterType.FreeFalling:
						return false;

					default:
						throw new System.ArgumentOutOfRangeException();
				}
			}
		}

		public List<AnchorInfo> Anchors { get; private set; }
		public int              LastBrokenConnectionsHash { get; set; }

		public bool AnyUnresolvedCollision
		{
			get { return unresolvedCollisions.Count > 0; }
		}

		public bool IsClusterOnlyAnchors
		{
			// Only compares counts, so a cluster with no bricks and no anchors also reports true.
			get { return Anchors.Count == Bricks.Count; }
		}

		public bool WasLastCollisionFatal
		{
			get { return unresolvedCollisions.Any(x => x.isFatal); }
		}

		public Vector3 LocalCenterOfMass
		{
			get { return rigidbodyClusterer.CenterOfMass; }
		}

		public Vector3 WorldCenterOfMass
		{
			get { return Instance.transform.TransformPoint(LocalCenterOfMass); }
		}

		public Vector3 GetVelocityAtPosition(Vector3 point)
		{
			// Rigid-body point velocity v + ω × r, with r measured from the world center of mass;
			// for ω=(0,0,1) and r=(1,0,0) the added term is (0,1,0).
			var localVector = (point - WorldCenterOfMass);
			return Rigidbody.velocity + Vector3.Cross(Rigidbody.angularVelocity, localVector);
		}

		public Matrix4x4 InertiaTensor
		{
			get { return rigidbodyClusterer.InertiaTensor; }
		}

		public Matrix4x4 WorldInertiaTensor
		{
			// Turns the cluster-space tensor into world orientation using the instance's current
			// rotation.
			get { return MRBMathHelper.RotateInertiaTensor(InertiaTensor, Instance.transform.rotation); }
		}

		public int  ClusterId    { get; private set; }
		public bool NeedsResolve { get; set; }

		public float Mass
		{
			get { return rigidbodyClusterer.Mass; }
		}

		public List<BrickBreakData> BrokenConnections { get; } = new List<BrickBreakData>();

		public BrickSortContainer       BricksContainer       { get; set; }
		public List<SimulatedBrick>     Bricks                { get; private set; } = new List<SimulatedBrick>();
		public List<SimulatedBrick>     TempBricksToBeSorted  { get; set; }
		public List<SimulatedBrick>     BricksSortedForSolving { get; set; }
		public BrickGraph<SimulatedBrick> brickGraph;
		public Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool;


		// result
		public Vector6 LastAcceleration { get; set; }
		public Vector6 LastCollisionAcceleration { get; set; }

		public bool IsAnchored
		{
			get { return Anchors.Count > 0; }
		}
		

		public (float normalScore, float forceScore) iterativeSolveError { get; set; }
		public PhysicsParameters                     PhysicsParams       { get; private set; }

		public float ForceSolveTime { get; set; }
		public int   FirstReachedPrecisionInFrame { get; set; }

		public string   Name { get; private set; }

		public Cluster( BrickGraph<SimulatedBrick> brickGraph, Pool<BrickGraphStudEdge<SimulatedBrick>> edgePool, PhysicsParameters physicsParams)
		{
			// Instance and rigidbody stay null until SetInstance is called.
			ClusterId = clusterCount++;
			Anchors = new List<AnchorInfo>();
			rigidbodyClusterer = new RigidbodyClusterer();
			this.brickGraph = brickGraph;
			this.edgePool = edgePool;
			PhysicsParams = physicsParams;
		}

		~Cluster()
		{
		}

		public void SetInstance( GameObject instance )
		{
			this.instance = instance;
			Name = instance.name;
			rigidbody = instance.GetComponent<Rigidbody>();
		}

		public void ResetBrickGraph(BrickGraph<SimulatedBrick> brickGraph)
		{
			this.brickGraph = brickGraph;
			Anchors.Clear();
			// Only clears the back-reference if the brick still points here, so bricks already
			// claimed by another cluster keep theirs.
			foreach (SimulatedBrick brick in Bricks)
				if (brick.Cluster == this)
					brick.Cluster = null;
			Bricks.Clear();
			TempBricksToBeSorted.Clear();
			BricksContainer.Clear();
			rigidbodyClusterer.Clear();
		}

		/// <summary>
		/// Gathers the non-anchor neighbours of every anchor, upward through Brick and downward
		/// through ConnectedBrick. Distinct drops bricks reached through several connections or
		/// several anchors.
		/// </summary>
		public List<SimulatedBrick> GetBricksConnectedToAnchors()
		{
			List<SimulatedBrick> bricks = new List<SimulatedBrick>();
			foreach (AnchorInfo anchor in Anchors)
			{
				foreach (var brickConnection in anchor.brick.connectionsUp)
				{
					var connectedBrick = brickConnection.Brick;
					if ( !connectedBrick.IsAnchor)
						bricks.Add(connectedBrick);
				}

				foreach (var brickConnection in anchor.brick.connectionsDown)
				{
					var connectedBrick = brickConnection.ConnectedBrick;
					if ( !connectedBrick.IsAnchor)
						bricks.Add(connectedBrick);
				}
			}

			return bricks.Distinct().ToList();
		}

		public void AddBrickToCluster(SimulatedBrick brick)
		{
			var clusterTransform = Instance.transform;
			// Parenting first makes localPosition and localRotation relative to the cluster, which
			// the mass accumulation below needs.
			brick.transform.SetParent(clusterTransform);

			var localPosition = brick.transform.localPosition;
			var localRotation = brick.transform.localRotation;
			// Brick center of mass in cluster space; with localPosition (0,1,0), identity rotation
			// and brick center (0,0.5,0), this gives (0,1.5,0).
			var localRbPosition = localRotation * brick.LocalCenterOfMass + localPosition;
			rigidbodyClusterer.AddRigidbody(brick.Mass,
											localRbPosition,
											localRotation,
											brick.LocalInertiaTensor);

			Bricks.Add(brick);
			brick.Cluster = this;
		}

		public void FinalizeCluster(bool wasReused)
		{
			// Compute must run before Mass, CenterOfMass or the inertia values are read.
			rigidbodyClusterer.Compute();

			Rigidbody.position = instance.transform.position;
			Rigidbody.mass = Mass;
			Rigidbody.centerOfMass = rigidbodyClusterer.CenterOfMass;
			// The tensor is handed over as a rotation plus eigenvalues, the diagonal form that
			// Unity's Rigidbody takes.
			Rigidbody.inertiaTensorRotation = rigidbodyClusterer.InertiaTensorRotation;
			Rigidbody.inertiaTensor = rigidbodyClusterer.InertiaTensorEigenvalues;

			NeedsResolve = true;

			LastCollisionAcceleration = Vector6.zero;
			// A reused cluster keeps its previous type and root binding.
			if ( !wasReused)
			{
				if (IsAnchored)
				{
					// One anchor carrying a SimulatedMovingAnchor is enough to make the whole
					// cluster kinematically moved.
					if (Anchors.Any(a => a.brick.GetComponent<SimulatedMovingAnchor>() != null))
						clusterType = ClusterType.KinematicallyMoved;
					else
						clusterType = ClusterType.StaticAnchor;
				}
				else
				{
					clusterType = ClusterType.FreeFalling;
				}

				instance.GetComponent<ClusterRootBinding>().SetImmediate(this);
			}
		}

		public void ClearCollisions()
		{
			unresolvedCollisions.Clear();
		}

		public void ComputeClusterAcceleration()
		{
			switch (clusterType)
			{
				case ClusterType.StaticAnchor:
					LastAcceleration = Vector6.zero;
					break;
				case ClusterType.FreeFalling:
					LastAcceleration = LastCollisionAcceleration +
									   new Vector6(PhysicsParams.gravity, Vector3.zero);
					break;
				case ClusterType.KinematicallyMoved:
				case ClusterType.ConnectedToOtherRigidbody:
					// There is no stored velocity yet on the first frame, so a finite difference
					// would be meaningless. Afterwards, a velocity change from (0,0,0) to
					// (0,-0.2,0) with DeltaTime 0.02 yields linear (0,-10,0).
					if (firstPhysicsFrame)
					{
						LastAcceleration = Vector6.zero;
					}
					else
					{
						var deltaVelocity = Rigidbody.velocity -
											lastRigidbodyVelocity;
						var deltaAngularVelocity =
							Rigidbody.angularVelocity -
							lastRigidbodyAngularVelocity;
						LastAcceleration = new Vector6(deltaVelocity,
			 										   deltaAngularVelocity) /
										   ConsistentServicesStepper.DeltaTime;
					}

					break;
			}
		}

		/// <summary>
		/// Run after ComputeClusterAcceleration each frame; the velocities saved here are the
		/// baseline for the next frame's difference.
		/// </summary>
		public void FinishPhysicsFrame()
		{
			ClearCollisions();

			lastRigidbodyVelocity = Rigidbody.velocity;
			lastRigidbodyAngularVelocity = Rigidbody.angularVelocity;
			firstPhysicsFrame = false;
		}

		private Vector3 lastRigidbodyVelocity;
		private Vector3 lastRigidbodyAngularVelocity;
		private bool firstPhysicsFrame = true;

		public AnchorInfo FindAnchorInfo(SimulatedBrick anchorBrick)
		{
			return Anchors.FirstOrDefault(x => x.brick == anchorBrick);
		}

		/// <summary>
		/// Only otherBrick decides anything; it is registered if it is an anchor.
		/// </summary>
		public void RegisterAnchorInfo(SimulatedBrick otherBrick,
									   SimulatedBrick owningBrick,
									   SimulatedBrick connectedBrick)
		{
			if (otherBrick.IsAnchor)
			{
				var anchor = otherBrick;
				GenerateAnchorInfo(anchor);
			}
		}
		public void GenerateAnchorInfo(SimulatedBrick anchorBrick)
		{
			// Looks up by brick so each anchor brick appears in Anchors at most once.
			AnchorInfo anchorInfo = FindAnchorInfo(anchorBrick);
			if (anchorInfo == null)
			{
				anchorInfo = new AnchorInfo() {brick = anchorBrick};
				Anchors.Add(anchorInfo);
			}
		}

		public void RemoveAnchor(AnchorInfo anchor)
		{
			Anchors.Remove(anchor);
		}

		/// <summary>
		/// Clears brick back-references and can move bricks to the cluster's parent while keeping
		/// their world pose. It then drops the anchors and destroys the cluster object.
		/// </summary>
		public void Destroy(bool unparentBricks)
		{
			foreach (SimulatedBrick brick in Bricks)
			{
				if ( !brick.IsNull())
				{
					if (brick.Cluster == this)
						brick.Cluster = null;
					if (unparentBricks)
						brick.transform.SetParent(Instance.transform.parent, true);
				}
			}

			DestroyAnchorConnections();
			GlobalEntityInstantiator.DestroyConsistent(Instance);
		}

		public void DestroyAnchorConnections()
		{
			// Removes from the end through RemoveAnchor until the list is empty.
			while (Anchors.Count > 0)
			{
				RemoveAnchor(Anchors.Last());
			}

			Anchors.Clear();
		}

		public void AddCollision(Collision collision)
		{
			bool isFatal = false;
			// A resolve is requested even when this collision is later discarded as too weak.
			RequestResolveClusterForces();

			// For a static cluster, contact with a body that has no rigidbody, is kinematic, or is
			// itself an anchored cluster is marked fatal.
			if (IsStaticCluster)
			{
				if (collision.rigidbody == null || collision.rigidbody.isKinematic)
				{
					isFatal = true;
				}
				else
				{
					// check if the clusters are anchored, then it is not really an external collision
					var crb = collision.gameObject.GetComponent<ClusterRootBinding>();
					if (crb != null && crb.Data.IsAnchored)
					{
						isFatal = true;
					}
				}
			}

			var collisionForce = GetCollisionForceFromCollision(collision, isFatal);
			// Non-fatal forces under 1% of gravity's magnitude are dropped; with gravity 9.81 the
			// cut-off is 0.0981.
			if (isFatal ||
				collisionForce.forceTorque.lin.magnitude >= PhysicsParams.gravity.magnitude * 0.01f)
			{
				AddCollisionForce(collisionForce);
			}
		}
		
		public void AddCollisionForce(CollisionForce collisionForce, bool applyToRigidbody = false)
		{
			unresolvedCollisions.Add(collisionForce);
			// The force is always recorded, but it is pushed onto the Rigidbody only when asked
			// and the cluster is not static.
			if (applyToRigidbody && !IsStaticCluster)
			{
				Rigidbody.AddForce(collisionForce.forceTorque.lin);
				Rigidbody.AddTorque(collisionForce.forceTorque.rot);
			}

			RequestResolveClusterForces();
		}

		void RequestResolveClusterForces()
		{
			NeedsResolve = true;
			// Resetting ForceSolveTime along with NeedsResolve marks the force solve as starting
			// over.
			ForceSolveTime = 0;
		}

		public void NotifyCollisionExit(Collision a)
		{
			RequestResolveClusterForces();
		}

		public override string ToString()
		{
			string result = Instance != null ? Instance.name : "";
			result += $"    ClusterType: {clusterType}";
			result += $"    Anchors: {Anchors.Count}";
			return result;
		}

		public bool IsPrimaryAnchorBrick(SimulatedBrick brick)
		{
			if (Anchors.Count == 0)
				return false;
			// The first anchor added counts as primary, so this depends on Anchors insertion
			// order.
			return Anchors[0].brick == brick;
		}

		//	for computation
		public List<CollisionForce> unresolvedCollisions = new List<CollisionForce>();
		public List<SimulatedBrick> collisionBricks = new List<SimulatedBrick>();
		private RigidbodyClusterer  rigidbodyClusterer;

		#region CollisionForce

		public class CollisionForce
		{
			public SimulatedBrick brick;
			public Vector6        forceTorque;
			public Vector3        position;
			public bool           isFatal;
		}

		public CollisionForce GetCollisionForceFromCollision(Collision collision, bool isFatal)
		{
			var collisionForce = new CollisionForce()
			{
				isFatal = isFatal
			};

			var impulse = collision.impulse;
			var normal = -collision.contacts[0].normal;
			Vector3 force;
			// A fatal contact with zero impulse still gets a unit force along the inverted contact
			// normal, so it is never lost.
			if ((impulse.magnitude) == 0 && isFatal)
			{
				force = normal;
			}
			else
			{
				// Flips the impulse to point along the inverted normal. Dividing by DeltaTime
				// turns it into a force, so impulse 0.1 at DeltaTime 0.02 gives 5. Clusters that
				// are not free falling take the opposite sign.
				if (Vector3.Dot(impulse, normal) < 0)
				{
					impulse = -(impulse);
				}

				var multiplicator = 1.0f / ConsistentServicesStepper.DeltaTime;

				if (clusterType != ClusterType.FreeFalling)
				{
					force = -impulse * multiplicator;
				}
				else
				{
					force = impulse * multiplicator;
				}
			}

			var contactCentroid = Vector3.zero;
			// The force is split equally across contacts and each share is moved to the centroid
			// with TranslateForceAndTorque, so the result is expressed about the contact centroid.
			var forcePerContact = force / collision.contacts.Length;

			collisionForce.forceTorque = Vector6.zero;
			var contactList = new List<ContactPoint>(collision.contactCount);
			collision.GetContacts(contactList);
			// Sorting with CollisionComparer makes the summation order follow that comparer
			// instead of the engine's contact order.
			contactList.Sort(CollisionComparer.instance);
			foreach (var contact in contactList)
			{
				contactCentroid += contact.point;
			}

			contactCentroid /= collision.contacts.Length;

			foreach (var contact in contactList)
			{
				var localBrick = contact.thisCollider.GetComponentInParent<SimulatedBrick>();
				if (localBrick == null)
				{
					Debug.LogError("MRBPhysics: Collision with non-Brick object");
					continue;
				}

				// When several contacts hit different bricks, the last matching contact's brick is
				// the one kept.
				collisionForce.brick = localBrick;
				collisionForce.forceTorque += new Vector6(forcePerContact, Vector3.zero).TranslateForceAndTorque(contact.point, 
																											 contactCentroid);
			}

			collisionForce.position = contactCentroid;
			return collisionForce;
		}
		#endregion

		/// <summary>
		/// Forwards the reset to every brick currently in the cluster.
		/// </summary>
		public void ResetMatrixCache()
		{
			foreach (var brick in Bricks)
			{
				brick.ResetMatrixCache();
			}
		}
	}
}
