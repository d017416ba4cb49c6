/*
 * Sways a plant's local rotation with noise from the VegetationWindSource service, but only while
 * its parent Rigidbody is within tiltLockAngle of upright or of upside down, because the absolute
 * dot product is used. Otherwise the starting rotation is held.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;

namespace TelroDex
{
	public class VegetationWind : InitializationBehaviour
	{
		[SerializeField]
		private float angle = 10f;
		[SerializeField]
		private float normalAngle = 10f;
		[SerializeField, Tooltip("Wind is only applied if tilted less than this angle.")]
		private float tiltLockAngle = 3f;

		private VegetationWindSource vegetationWindSource;
		private Quaternion initialRotation;

		private Vector2 XNoiseOffset;
		private Vector2 YNoiseOffset;
		
		private Rigidbody rigidbody;
		protected override System.Collections.IEnumerable AwakeEx()
		{
			rigidbody = GetComponentInParent<Rigidbody>();
			initialRotation = transform.localRotation;
			// Seeding the noise by world XZ gives neighbouring plants similar sway. The random
			// unit-circle offset separates the second axis from the first.
			XNoiseOffset = transform.position.XZ();
			YNoiseOffset = transform.position.XZ() + RandomHelper.insideUnitCircle;
			return WaitAll(base.AwakeEx(), GetService(out vegetationWindSource));
		}

		private void Update()
		{
			// The factor converts degrees to radians. A 3-degree lock gives a cosine of about
			// 0.9986.
			float cosTiltLockAngle = Mathf.Cos(tiltLockAngle * 1.745329005559855e-02f);
			if (Mathf.Abs(Vector3.Dot(rigidbody.transform.up, Vector3.up)) > cosTiltLockAngle)
			{
				WindOffset windOffset = vegetationWindSource.GetWindOffset(XNoiseOffset, YNoiseOffset);
				Quaternion windRotation = Quaternion.Euler(windOffset.offset * angle, 0, windOffset.normalOffset * normalAngle);
				transform.localRotation = windRotation * initialRotation;
			}
			else
			{
				transform.localRotation = initialRotation;
			}
		}
	}
}
