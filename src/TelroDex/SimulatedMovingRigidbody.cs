/*
 * Makes a rigidbody follow a ghost transform. While enabled it registers with the consistent
 * stepper. Before each physics step it moves the body to the ghost's position, and to its rotation
 * if applyRotation is set. Unlike the anchor version, it copies the ghost's pose directly with no
 * stored offset.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

namespace TelroDex
{
	public class SimulatedMovingRigidbody : InitializationBehaviour, IConsistentService
	{
		public int Order { get { return 23; } }

		public System.Action InitializeSimulation { get { return null; } }
		public System.Action BeforePhysics2D { get { return UpdateBeforePhysics; } }
		public System.Action UpdateConsistent { get { return null; } }

		public Transform movementGhost;
		public bool applyRotation;

		Rigidbody rigidbody;

		protected override IEnumerable AwakeEx()
		{
			yield return base.AwakeEx();
			this.rigidbody = GetComponent<Rigidbody>();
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

		void UpdateBeforePhysics()
		{
			// rigidbody stays null if the object has no Rigidbody, or until AwakeEx has run past
			// its yield.
			if ((this.rigidbody == null) || (this.movementGhost == null))
			{
				return;
			}

			// Moves every step, without checking whether the position changed.
			this.rigidbody.MovePosition(movementGhost.position);

			if (applyRotation)
			{
				this.rigidbody.MoveRotation(movementGhost.rotation);
			}
		}
	}
}
