/*
 * Drives a physics cluster from a moving ghost transform through an anchor brick. At simulation
 * start it records the cluster rigidbody's position and rotation in the anchor's local frame.
 * Before each physics step, if a ghost is set and this brick is the cluster's primary anchor, it
 * moves the rigidbody so it keeps that offset relative to the ghost. It can also keep the same
 * relative rotation. Any real move marks the cluster for resolving. Cluster must be assigned
 * before InitializeSimulation runs, since OnInitSimulation reads its rigidbody.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using System.Collections;
using UnityEngine;
using MRBPhysics = ZALVETIA.MRBPhysics;

namespace TelroDex
{
	public class SimulatedMovingAnchor : InitializationBehaviour, IConsistentService
	{
		/// <summary>
		/// Same step order value as SimulatedMovingRigidbody.
		/// </summary>
		public int Order { get { return 23; } }

		public System.Action InitializeSimulation { get { return OnInitSimulation; } }
		public System.Action BeforePhysics2D { get { return UpdateBeforePhysics; } }
		public System.Action UpdateConsistent { get { return null; } }

		public Transform MovementGhost { private get; set; }
		public bool ApplyRotation { private get; set; }
		public MRBPhysics.Cluster Cluster { private get; set; }

		SimulatedBrick brick;

		Rigidbody clusterRigidbody;

		Quaternion anchorInverseRot;

		Vector3 clusterPosInLocalAnchorCoords;
		Quaternion clusterRotationInLocalAnchorCoords;

		public bool IsPrimaryAnchor
		{
			get
			{
				if (Cluster == null)
				{
					return false;
				}

				return Cluster.IsPrimaryAnchorBrick(brick);
			}
		}

		protected override IEnumerable AwakeEx()
		{
			this.brick = GetComponent<SimulatedBrick>();
			return base.AwakeEx();
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			// Registration lasts only while enabled, so a disabled anchor no longer moves its
			// cluster.
			ConsistentServicesStepper.RegisterConsistentService(this);
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			ConsistentServicesStepper.UnRegisterConsistentService(this);
		}

		void OnInitSimulation()
		{
			clusterRigidbody = Cluster.Rigidbody;
			anchorInverseRot = Quaternion.Inverse(transform.rotation);
			// Example: anchor at the origin with no rotation and cluster at (1,0,0) gives offset
			// (1,0,0). A ghost later at (5,0,0) with a 90° yaw puts the cluster at (5,0,-1).
			clusterPosInLocalAnchorCoords = anchorInverseRot * (clusterRigidbody.transform.position - transform.position);
			clusterRotationInLocalAnchorCoords = anchorInverseRot * clusterRigidbody.transform.rotation;
		}

		void UpdateBeforePhysics()
		{
			if (MovementGhost == null)
			{
				return;
			}

			// Only the primary anchor moves the cluster, so a cluster with several anchors is
			// driven by one of them.
			if (!IsPrimaryAnchor)
			{
				return;
			}

			var currentRot = MovementGhost.rotation;
			Vector3 newPos = MovementGhost.position + (currentRot * clusterPosInLocalAnchorCoords);
			// Unity's vector equality is approximate, so tiny differences skip both the move and
			// the resolve flag.
			if (clusterRigidbody.position != newPos)
			{
				clusterRigidbody.MovePosition(newPos);
				Cluster.NeedsResolve = true;
			}

			if (ApplyRotation)
			{
				Quaternion newRot = currentRot * clusterRotationInLocalAnchorCoords;
				if (clusterRigidbody.rotation != newRot)
				{
					clusterRigidbody.MoveRotation(newRot);
					Cluster.NeedsResolve = true;
				}
			}
		}
	}
}
