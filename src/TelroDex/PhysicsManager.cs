/*
 * Scales a rigidbody's linear and angular velocity down to given maxima while keeping their
 * direction. A limit of zero or less skips that check. For example, a speed of 20 with a limit of
 * 5 is multiplied by 0.25.
 */
using System.Security.Permissions;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.MRBPhysics;
using UnityEngine;


namespace TelroDex
{
	public class PhysicsManager : SingletonInitializationBehaviour<PhysicsManager>
	{
		#region Static methods

		public PhysicsParameters MRBPhysicsParameters;

		#region velocity limitation
		/// <summary>
		/// Reads the limits from the singleton's physics parameters.
		/// </summary>
		public static void LimitVelocity(Rigidbody rigidbody)
		{
			var physicsParameters = instance.MRBPhysicsParameters;
			LimitVelocity(rigidbody, physicsParameters.MaxPhysicsVelocity, physicsParameters.MaxPhysicsVelocityAngular);
		}

		public static void LimitVelocity(Rigidbody rigidbody, float maxVelocity, float maxAngularVelocity)
		{
			if (rigidbody)
			{
				if (maxVelocity > 0)
				{
					if (rigidbody.velocity.magnitude > maxVelocity)
					{
						rigidbody.velocity = rigidbody.velocity * (maxVelocity / rigidbody.velocity.magnitude);
					}
				}
				if (maxAngularVelocity > 0)
				{
					if (rigidbody.angularVelocity.magnitude > maxAngularVelocity)
					{
						rigidbody.angularVelocity = rigidbody.angularVelocity * (maxAngularVelocity / rigidbody.angularVelocity.magnitude);
					}
				}			
			}
		}
		#endregion
		#endregion
	}
}
