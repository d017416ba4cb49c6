using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Mirrors the fader onto a CanvasGroup. It blocks raycasts only while it is fully transparent, at
/// a fade value of exactly 0.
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
			cGroup.blocksRaycasts = value == 0f;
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
