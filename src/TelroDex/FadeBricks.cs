/*
 * Fades every mesh renderer under this object by camera pitch. It writes an _Alpha float into each
 * renderer's materials only when the computed value changes, and resets _Alpha to 1 on disable.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
	public class FadeBricks : InitializationBehaviour
	{
		[Range(0, 1)]
		public float minAlpha = 1f;
		public float cameraMinXAngle = 5f;
		public float cameraMaxXAngle = 15f;

		Renderer[] renderers;

		float oldAlpha = 1f;

		protected override System.Collections.IEnumerable AwakeEx()
		{
			renderers = GetComponentsInChildren<MeshRenderer>();
			return WaitAll(base.AwakeEx());
		}

		void Update()
		{
			var newAlpha = GetAlpha();
			
			if (oldAlpha != newAlpha)
			{
				foreach (var r in renderers)
				{
					foreach (var m in r.materials)
					{
						m.SetFloat("_Alpha", newAlpha);
					}
				}

				oldAlpha = newAlpha;
			}
		}

		public float GetAlpha()
		{
			var mainCamera = Camera.main;
			// Pitch is positive when the camera looks downward, because forward.y is then
			// negative.
			float camPitch = -Mathf.Asin(mainCamera.transform.forward.y) * Mathf.Rad2Deg;
			if (camPitch < cameraMinXAngle)
			{
				return minAlpha;
			}
			float deltaAngle = cameraMaxXAngle - cameraMinXAngle;
			// With angles 5 and 15 and a pitch of 10, the result is 0.5. minAlpha acts as a floor,
			// so with minAlpha 0.7 the same pitch gives 0.7. A pitch of 15 or more gives 1.
			return Mathf.Clamp((camPitch - cameraMinXAngle) / deltaAngle, minAlpha, 1);
		}

		protected override void OnDisableEx()
		{
			foreach (var r in renderers)
			{
				// Restores full opacity on every material of each renderer.
				foreach (var m in r.materials)
				{
					m.SetFloat("_Alpha", 1);
				}
			}

			oldAlpha = 1f;
		}
	}
}
