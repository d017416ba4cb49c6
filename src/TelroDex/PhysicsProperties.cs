/*
 * Serializable record of mass, centre of mass and inertia tensor. ToString prints each through
 * ToStringG17 but shows only the tensor's diagonal.
 */
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
	[System.Serializable]
	public class PhysicsProperties
	{
		public float mass;
		public Vector3 centerOfMass;
		public Matrix4x4 inertiaTensor;

		public override string ToString()
		{
			var diag = new Vector3(inertiaTensor.m00, inertiaTensor.m11, inertiaTensor.m22);

			return
				"Mass: " + mass.ToStringG17() + "\n" +
				"CenterOfMass: " + centerOfMass.ToStringG17() + "\n" +
				"InertiaTensor: " + diag.ToStringG17();
		}
	}
}
