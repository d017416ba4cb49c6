/*
 * Scales a custom cursor texture with the screen height and applies it through Cursor.SetCursor.
 * The target size is rounded to a power of two and never goes below minCursorSize. Scaled copies
 * are kept in a static cache keyed by width, so each size is built only once. LateUpdate does work
 * only while the cursor is active and only when the height has changed since the last frame it
 * handled.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class CustomCursorHandler : SingletonInitializationBehaviour<CustomCursorHandler>
{
	[SerializeField, Tooltip("Maybe set in BuildConfigurator")]
	private bool useCustomCursor;
	private bool Active => useCustomCursor && cursorImage != null && Cursor.visible;

	[SerializeField, Tooltip("The cursor size relative to the referenceScreenHeight. Will get scaled with the actual screen's height")]
	private int cursorSize = 64;
	[SerializeField, Tooltip("The cursor will never get downscaled smaller that this size")]
	private int minCursorSize = 32;
	[SerializeField]
	private CursorMode cursorMode;
	[SerializeField]
	private int referenceScreenHeight = 1080;
	[SerializeField]
	private Texture2D cursorImage;
	[SerializeField]
	private Vector2 hotSpotNormalized;

	private int lastScreenHeight;


	protected override IEnumerable AwakeEx()
	{
		yield return base.AwakeEx();

		// Seeds the cache with the authored image under its own width, so a computed size equal to
		// that width reuses it instead of building a scaled copy.
		if (cursorImage != null && !cursorImageCache.ContainsKey(cursorImage.width))
		{
			cursorImageCache.Add(cursorImage.width, cursorImage);
		}
	}
	
	private void SetCursor(Texture2D cursorImage)
	{
		Debug.Log($"Set Cursor with size: {cursorImage.width}x{cursorImage.height}");
		Cursor.SetCursor(cursorImage, hotSpotNormalized * cursorImage.width, cursorMode);
	}

	/// <summary>
	/// Static, so all handlers share it and it outlives any single instance.
	/// </summary>
	private static Dictionary<int, Texture2D> cursorImageCache = new Dictionary<int, Texture2D>();
	
	private void LateUpdate()
	{
		if (!Active)
		{
			return;
		}

		// Auto mode uses the monitor's resolution; other modes use the game window's height.
		var actualScreenHeight = cursorMode == CursorMode.Auto ? Screen.currentResolution.height : Screen.height;

		// lastScreenHeight starts at 0, so the first active frame always sets the cursor.
		if (lastScreenHeight == actualScreenHeight)
		{
			return;
		}
		lastScreenHeight = actualScreenHeight;

		var cursorSizeScaled = ((float)actualScreenHeight / (float)referenceScreenHeight) * cursorSize;
		// With height 1440, reference 1080 and cursorSize 64: 85.33 rounds to 85, stays above the
		// minimum of 32, and the closest power of two is 64.
		var newCursorSize = Mathf.ClosestPowerOfTwo(Mathf.Max(minCursorSize, Mathf.RoundToInt(cursorSizeScaled)));
		
		if (!cursorImageCache.TryGetValue(newCursorSize, out var textureToSet))
		{
			textureToSet = CreateCursor(newCursorSize);
			cursorImageCache.Add(newCursorSize, textureToSet);
		}
		SetCursor(textureToSet);
	}

	private Texture2D CreateCursor(int newCursorSize)
	{
		using (TordeRelProfiling.Profile("Forging cursor texture"))
		{
			var newCursorImage = Instantiate(cursorImage);
			Texture2DScaler.Bilinear(newCursorImage, newCursorSize, newCursorSize);
			
			return newCursorImage;
		}
	}
}
