/*
 * A singleton that computes a time-varying wind offset from two Perlin noise samples, one along
 * the wind direction and one normal to it, then rotates the pair by directionAngle.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;

namespace TelroDex
{
	public class VegetationWindSource : SingletonInitializationBehaviour<VegetationWindSource>
	{
		[SerializeField, Tooltip("In direction")]
		private float amplitude = 1.0f; //In direction
		[SerializeField, Tooltip("Normal to direction")]
		private float normalAmplitude = 1.0f;
		[SerializeField, Tooltip("In direction")]
		private float frequency = 1.0f; //In direction
		[SerializeField, Tooltip("Normal to direction")]
		private float normalFrequency = 1.0f;

		[SerializeField, Tooltip("Counterclockwise. Z is forward"), Range(0, 359)]
		private float directionAngle = 0;

		public WindOffset GetWindOffset(Vector2 noiseSampleOffset, Vector2 normalNoiseSampleOffset)
		{
			// Noise in 0..1 is mapped to -1..1 before scaling. For example, 0.75 becomes 0.5,
			// which is an offset of 0.5 at amplitude 1.
			Vector2 offsets = new Vector2(
				amplitude * (GetPerlinNoise(noiseSampleOffset, frequency) * 2.0f - 1.0f),
				normalAmplitude * (GetPerlinNoise(normalNoiseSampleOffset, normalFrequency) * 2.0f - 1.0f))
			.Rotate(directionAngle);
			return new WindOffset(offsets.x, offsets.y);
		}

		/// <summary>
		/// Both coordinates advance equally with time, so the sample drifts diagonally through the
		/// noise field from the given offset. Clamp01 keeps the result in 0..1, since PerlinNoise
		/// can slightly leave that range.
		/// </summary>
		private float GetPerlinNoise(Vector2 sampleOffset, float frequency) => 
			Mathf.Clamp01(
				Mathf.PerlinNoise(
					Time.time * frequency + sampleOffset.x, 
					Time.time * frequency + sampleOffset.y));
	}

	public struct WindOffset
	{
		public readonly float offset;
		public readonly float normalOffset;

		public WindOffset(float offset, float normalOffset)
		{
			this.offset = offset;
			this.normalOffset = normalOffset;
		}
	}
}
