/*
 * Drives interactability by handing a flag to an InteractabilityHandler on the same GameObject,
 * and creates that handler on first use if none exists. The generic subclasses add one, two or
 * three injected services, each looked up by a serialized name. Their AwakeEx waits for the base
 * initialization and every lookup before it completes, so derived code can rely on the Source
 * fields being assigned.
 */
using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public abstract class Interactability<T> : Interactability
	{
		[SerializeField]
		private string SourceName;

		[Injected]
		protected T Source;


		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
			this.GetService(out Source, SourceName));
		}
	}


	public abstract class Interactability<T, T2> : Interactability
	{
		[SerializeField]
		private string SourceName;

		[Injected]
		protected T Source;

		[SerializeField]
		private string Source2Name;

		[Injected]
		protected T2 Source2;

		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
				this.GetService(out Source, SourceName),
				this.GetService(out Source2, Source2Name));
		}
	}

	public abstract class Interactability<T, T2, T3> : Interactability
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

		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
				this.GetService(out Source, SourceName),
				this.GetService(out Source2, Source2Name),
				this.GetService(out Source3, Source3Name));
		}
	}

	/// <summary>
	/// Non-generic base that owns the handler lookup and the invert flag shared by all the generic
	/// variants.
	/// </summary>
	public abstract class Interactability : InitializationBehaviour
	{
		private InteractabilityHandler interactabilityHandler;
		[SerializeField]
		protected bool invert;
		protected void SetInteractable(bool interactable)
		{
			// The handler is resolved lazily and cached, so repeated calls skip the GetComponent
			// lookup.
			if (interactabilityHandler == null)
			{
				interactabilityHandler = GetComponent<InteractabilityHandler>();
				if (interactabilityHandler == null)
					interactabilityHandler = gameObject.AddComponent<InteractabilityHandler>();
			}
			// XOR with invert flips the requested state; for example, interactable true with
			// invert true sends false.
			interactabilityHandler.SetInteractable(this, interactable ^ invert);
		}
	}
}
