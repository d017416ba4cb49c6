/*
 * Reports whether the device is an Android TV; the property always returns false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{
	public static class AndroidDeviceTypeDetection
	{
		private static bool? isAndroidTV;
		public static bool IsAndroidTV =>  false;
	}
}
