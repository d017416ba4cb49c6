/*
 * During play only, registers a handler for late atlas requests. The handler logs a warning naming
 * the atlas and leaves the callback uncalled, so no atlas is supplied.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;

public static class SpriteAtlasRequestHandler
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	public static void RegisterCallback()
	{
		if (Application.isPlaying)
		{
			SpriteAtlasManager.atlasRequested += SpriteAtlasManager_atlasRequested;
		}
	}

	static void SpriteAtlasManager_atlasRequested(string atlasName, Action<SpriteAtlas> callback)
	{
		CSDebug.LogWarning(atlasName + " was requested but could not be provided.");
	}
}
