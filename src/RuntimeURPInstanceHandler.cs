/*
 * Keeps a runtime clone of a URP asset as the active render pipeline. Init clones the current
 * quality level's asset before the first scene loads. SetRenderPipelineAsset swaps in a clone of
 * another asset, destroys the previous clone and raises OnRenderPipelineInstanceChanged. An app
 * restart puts the original asset back and destroys the clone.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using ZALVETIA.Essentials;

public static class RuntimeURPInstanceHandler
{
	private static UniversalRenderPipelineAsset originalAsset;

	private static UniversalRenderPipelineAsset instance;

	public static UniversalRenderPipelineAsset RenderPipelineAsset
	{
		get
		{
			return QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;
		}
		private set
		{
			QualitySettings.renderPipeline = value;
		}
	}

	public static event Action OnRenderPipelineInstanceChanged;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	public static void Init()
	{
		SetRenderPipelineAsset(RenderPipelineAsset);
		AppRestarter.OnBeforeAppRestart += AppRestarter_OnBeforeAppRestart;
	}

	private static void AppRestarter_OnBeforeAppRestart()
	{
		RenderPipelineAsset = originalAsset;
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance);
		}
		instance = null;
	}

	public static void SetRenderPipelineAsset(UniversalRenderPipelineAsset asset)
	{
		// Null is ignored, and so is the source the live clone was already made from; a different
		// source, or no clone yet, produces a new clone.
		if (!(asset == null) && (!(instance != null) || !(originalAsset == asset)))
		{
			originalAsset = asset;
			RenderPipelineAsset = UnityEngine.Object.Instantiate(originalAsset);
			if (instance != null)
			{
				UnityEngine.Object.Destroy(instance);
			}
			instance = RenderPipelineAsset;
			RuntimeURPInstanceHandler.OnRenderPipelineInstanceChanged?.Invoke();
		}
	}
}
