using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Mirrors the fader onto a CanvasGroup. It blocks raycasts while it covers the screen, at any fade
/// value above 0, and lets them through once it is fully transparent.
/// </summary>
public class SceneFaderAlphaSetter : InitializationBehaviour
{
	[Injected]
	private SceneFader sceneFader;

	private CanvasGroup cGroup;

	private float FadeValue
	{
		set
		{
			cGroup.alpha = value;
			cGroup.blocksRaycasts = value > 0f;
		}
	}

	protected override IEnumerable AwakeEx()
	{
		// Needs a CanvasGroup on the same object; otherwise setting FadeValue throws.
		cGroup = GetComponent<CanvasGroup>();
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out sceneFader));
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		FadeValue = sceneFader.FadeValueNormalized;
	}
}
