/*
 * Lifts a rigidbody with the rockets attached to it. Each BrickSleighRocket registers itself
 * through AddRocket, and the first one also calls SetValues and assigns the rigidbody. One second
 * after Start, FixedUpdate runs a single stability check. It averages the positions of the
 * unblocked rockets into a lift point and sums their forces. A stable body becomes kinematic and
 * glides 400 units upward. Otherwise force is pushed at the lift point until the centre of mass
 * reaches hoverHeight, and then a fixed hover force and a fall-speed clamp take over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
	public class BrickSleighLifter : MonoBehaviour
	{
		#region PublicFields

		/// <summary>
		/// A negative value marks the lifter as unconfigured, and BrickSleighRocket only calls
		/// SetValues while it is below zero.
		/// </summary>
		public float hoverHeight = -1;
		
		public float minCenterOfMassDeviation;
		
		public float maxCenterOfMassDeviation;
		
		/// <summary>
		/// Capped at maxAntiGravityForce and multiplied by the body's mass when applied, so the
		/// upward acceleration does not depend on mass.
		/// </summary>
		public float antiGravityForce;
		
		public Rigidbody rigidbody;
		#endregion
		
		
		#region PrivateFields

		private List<BrickSleighRocket> rockets;

		private int firingRocketCount;
		
		/// <summary>
		/// Overwritten by each AddRocket call, so the value from the last registered rocket
		/// applies.
		/// </summary>
		private float maxAntiGravityForce;
		
		/// <summary>
		/// Stays at its last value, initially 0, whenever the check returns before the deviation is
		/// computed.
		/// </summary>
		private float deviationFactor;

		private Vector3 forceDirection;
		
		private Vector3 liftPosition;

		/// <summary>
		/// A latch that stays true once the hover height has been reached.
		/// </summary>
		private bool enteredHoverHeight;
		
		private bool hasCheckedFlightBehaviour = false;
		
		private bool isStable = false;
		
		private float startTime;

		private Vector3 stableTargetPosition;

		private Vector3 smoothDampVelocity;

		private Vector3 centerOfMassBias;
		#endregion
		
		
		#region Unity Event Methods

		private void Start()
		{
			startTime = Time.timeSinceLevelLoad;
			hasCheckedFlightBehaviour = false;
			isStable = false;
			centerOfMassBias = new Vector3(-20, 0, 0);
		}
		#endregion
		
		
		#region Public Methods

		public void SetValues(float minCenterOfMassDeviation, float maxCenterOfMassDeviation, float hoverHeight)
		{
			this.minCenterOfMassDeviation = minCenterOfMassDeviation;
			this.maxCenterOfMassDeviation = maxCenterOfMassDeviation;
			this.hoverHeight = hoverHeight;
		}
		
		/// <summary>
		/// Creates the list on first use; a rocket is added again if it registers twice.
		/// </summary>
		public void AddRocket(BrickSleighRocket rocket, float maxAntiGravityForce)
		{
			if (rockets == null)
			{
				rockets = new List<BrickSleighRocket>();
			}

			rockets.Add(rocket);
			this.maxAntiGravityForce = maxAntiGravityForce;
		}
		#endregion
		
		
		#region Private Methods

		/// <summary>
		/// Horizontal distance from the lift point to the biased centre of mass, mapped to 0..1.
		/// With min 2 and max 10, a distance of 6 gives 0.5, and any distance up to 2 gives 0.
		/// </summary>
		private float CalculateCenterOfMassDeviation(Vector3 liftPosition)
		{
			if (rigidbody != null)
			{
				var groundPosition = liftPosition;
				
				var com = rigidbody.worldCenterOfMass + centerOfMassBias;
				
				var direction = (groundPosition - com);
				
				direction.y = 0;

				deviationFactor = Mathf.InverseLerp(minCenterOfMassDeviation, maxCenterOfMassDeviation, direction.magnitude);

				return deviationFactor;
			}

			return 0;
		}

		private bool CheckStability()
		{
			CalculateRocketBehaviour(ref firingRocketCount, ref antiGravityForce, ref liftPosition);

			if (rigidbody == null)
			{
				return false;
			}
			
			// Fewer than four unblocked rockets is never stable.
			if (firingRocketCount < 4)
			{
				return false;
			}

			float deviation = CalculateCenterOfMassDeviation(liftPosition);

			// Stable only when the lift point lies within minCenterOfMassDeviation.
			if (deviation > 0)
			{
				return false;
			}

			return true;
		}

		private void CalculateRocketBehaviour(ref int rocketCount, ref float antiGravityForce, ref Vector3 liftPosition)
		{
			rocketCount = 0;
			liftPosition = Vector3.zero;
			
			for (var i = 0; i < rockets.Count; i++)
			{
				if (!rockets[i].isBlocked)
				{
					liftPosition += rockets[i].transform.position;
					antiGravityForce += rockets[i].GetAntiGravityForce();
					rocketCount++;
				}
			}
			
			antiGravityForce = Mathf.Min(antiGravityForce, maxAntiGravityForce);
			// With no unblocked rockets the lift acts at the centre of mass.
			liftPosition = rocketCount > 0 ? liftPosition / rocketCount : rigidbody.worldCenterOfMass;
		}
		#endregion
		
		
		#region Unity Event Methods

		private void FixedUpdate()
		{
			// The delay gives rockets time to register from their own FixedUpdate.
			if (rigidbody == null || rockets == null || Time.timeSinceLevelLoad - startTime < 1f)
			{
				return;
			}

			// Evaluated once, so the stable or unstable mode is fixed for the body's lifetime.
			if (!hasCheckedFlightBehaviour)
			{
				isStable = CheckStability();
				
				stableTargetPosition = rigidbody.position + Vector3.up * 400f;

				enteredHoverHeight = false;

				if (isStable)
				{
					rigidbody.isKinematic = true;
					rigidbody.useGravity = false;
				}

				hasCheckedFlightBehaviour = true;
			}

			if (isStable)
			{
				var currentPos = rigidbody.position;
				
				// Smooth time 1 second, speed capped at 80.
				rigidbody.MovePosition(Vector3.SmoothDamp(currentPos, stableTargetPosition, ref smoothDampVelocity, 1f, 80, Time.fixedDeltaTime));
			}
			else
			{		
				// A deviation of 0 pushes straight up; a deviation of 1 blends the body's up axis
				// and world up equally before normalising.
				forceDirection = transform.up * deviationFactor * 0.5f + Vector3.up * (1f - deviationFactor * 0.5f);
				forceDirection.Normalize();
			
				if (rigidbody.worldCenterOfMass.y < hoverHeight && !enteredHoverHeight)
				{
					rigidbody.AddForceAtPosition(forceDirection * rigidbody.mass * antiGravityForce, liftPosition);
				}
				else
				{
					if (!enteredHoverHeight)
					{
						enteredHoverHeight = true;
					}
				
					forceDirection = (transform.up * 0.6f + Vector3.up);
										
					forceDirection.Normalize();

					rigidbody.AddForceAtPosition(forceDirection * rigidbody.mass * 600, liftPosition);
				
					var velocity = rigidbody.velocity;
				
					// Limits falling speed to 10 units per second.
					velocity.y = Mathf.Max(velocity.y, -10f);
				
					rigidbody.velocity = velocity;
				}
			}
		}
		#endregion
	}
}
