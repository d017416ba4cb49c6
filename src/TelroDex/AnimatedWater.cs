/*
 * Each frame, every direct child of this object is treated as a water brick. It gets a height and
 * a tilt from Perlin noise sampled at its local x/z. perlinNoiseAnim grows by speed each second,
 * so the pattern drifts over time.
 */
using UnityEngine;

namespace TelroDex
{
	public class AnimatedWater : MonoBehaviour
	{
		public float noiseScale = 0.013f;
		public float heightScale = 12; 
		public float sampleOffset = 0.1f;
		public float slopeScale = 0.1f;
		public float speed = 1.0f;
		
		GameObject[] waterBricks;

		float perlinNoiseAnim;
	
		void Start()
		{
		}
	
		private void Update()
		{
			foreach (Transform brick in this.transform)
			{
				var pos = brick.localPosition;
				
				var x = Mathf.PerlinNoise(pos.x * noiseScale + perlinNoiseAnim, pos.z * noiseScale + perlinNoiseAnim) * slopeScale;
				var nextRandX = Mathf.PerlinNoise(pos.x * noiseScale + perlinNoiseAnim + sampleOffset, pos.z * noiseScale + perlinNoiseAnim) * slopeScale;
				var nextRandZ = Mathf.PerlinNoise(pos.x * noiseScale + perlinNoiseAnim, pos.z * noiseScale + perlinNoiseAnim + sampleOffset) * slopeScale;

				var v1 = pos;
				v1.y += x;

				// v1, v2 and v3 are three points on the noise surface, sampleOffset apart along x
				// and along z. Their edge vectors give the surface normal.
				var v2 = pos + new Vector3(sampleOffset, nextRandX, 0);
				var v3 = pos + new Vector3(0, nextRandZ, sampleOffset);

				var side0 = v2 - v1;
				var side1 = v3 - v1;


				var normal = Vector3.Cross(side1, side0).normalized;

				side0 = side0.normalized;
				var rX = Vector3.Cross(normal, side0).normalized;
				// The matrix columns rX, normal and side0 form an orthonormal basis, so the
				// brick's local up axis follows the surface normal.
				var m = new Matrix4x4(rX, normal, side0, new Vector4(0, 0, 0, 1));
				var q = m.rotation;
				
				// Height uses the slope sample multiplied by heightScale, while the tilt uses the
				// unscaled samples.
				var newPos = new Vector3(pos.x, x * heightScale, pos.z);
				brick.localPosition = newPos;

				brick.localRotation = q;
			}

			perlinNoiseAnim += Time.deltaTime * speed;
		}
	}
}
