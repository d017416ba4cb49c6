/*
 * Sets a CanvasGroup's interactable flag on behalf of subclasses, with an optional inversion set
 * in the inspector. The non-generic base caches the CanvasGroup in Awake, and SetInteractable
 * writes to it. The generic variants add one to three injected dependencies, resolved with
 * GetService alongside the base AwakeEx in one WaitAll. Subclasses decide when to call
 * SetInteractable.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	[Obsolete("Dont use anymore. use Interactability.cs instead")]
	public abstract class CanvasGroupInteractability<T> : CanvasGroupInteractability
	{
		[SerializeField]
		private string SourceName;
		[Injected]
		protected T Source;
		override protected IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(), this.GetService(out this.Source, this.SourceName));
		}
	}

	[Obsolete("Dont use anymore. use Interactability.cs instead")]
	public abstract class CanvasGroupInteractability<T, T2> : CanvasGroupInteractability
	{
		[SerializeField]
		private string SourceName;
		[Injected]
		protected T Source;
		[SerializeField]
		private string Source2Name;
		[Injected]
		protected T2 Source2;
		override protected IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				this.GetService(out this.Source, this.SourceName),
				this.GetService(out this.Source2, this.Source2Name));
		}
	}

	[Obsolete("Dont use anymore. use Interactability.cs instead")]
	public abstract class CanvasGroupInteractability<T, T2, T3> : CanvasGroupInteractability
	{
		[SerializeField]
		private string SourceName;
		[Injected]
		protected T Source;
		[SerializeField]
		private string Source2Name;
		[Injected]
		protected T2 Source2;
		[SerializeField]
		private string Source3Name;
		[Injected]
		protected T3 Source3;
		override protected IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				this.GetService(out this.Source, this.SourceName),
				this.GetService(out this.Source2, this.Source2Name),
				this.GetService(out this.Source3, this.Source3Name));
		}
	}

	/// <summary>
	/// RequireComponent makes Unity add a CanvasGroup alongside this component, so the GetComponent
	/// call in Awake has one to find.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	[Obsolete("Dont use anymore. use Interactability.cs instead")]
	public abstract class CanvasGroupInteractability : InitializationBehaviour
	{
		private CanvasGroup canvasGroup;
		[SerializeField]
		protected bool invert;
		override protected void Awake()
		{
			base.Awake();
			// SetInteractable relies on this cached reference, so it must not be called before
			// Awake has run.
			this.canvasGroup = this.GetComponent<CanvasGroup>();
		}
		protected void SetInteractable(bool interactable)
		{
			// Unity's overloaded == makes a destroyed component compare equal to null, so a call
			// that arrives after destruction returns instead of touching the CanvasGroup.
			if(this == null)
			{
				return;
			}
			// The XOR flips the request when invert is set: interactable true with invert true
			// gives false, and false with invert true gives true.
			this.canvasGroup.interactable = interactable ^ this.invert;
		}
	}
}
