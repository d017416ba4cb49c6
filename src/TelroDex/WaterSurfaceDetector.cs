/*
 * Treats a material as water when its name begins with "WaterSurface".
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
	public static class WaterSurfaceDetector
	{
		public static bool IsWaterSurface(UnityEngine.Material material)
		{
			return material.name.StartsWithFast("WaterSurface");
		}
	}
}
