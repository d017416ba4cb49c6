/*
 * Text components that get one, two or three services, each chosen by a serialized name. Each
 * AwakeEx waits for the base initialization and all GetService calls together, so derived classes
 * can use Source, Source2 and Source3 once initialization finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public abstract class UIText<T> : UIText
	{
		[Injected]
		protected T Source;
		[SerializeField]
		private string SourceName;

		protected override IEnumerable AwakeEx()
		{
			// The generic argument is explicit here; the other variants infer it from the out
			// field.
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(), this.GetService<T>(out Source, SourceName));
		}
	}

	public abstract class UIText<T, T2> : UIText
	{
		[Injected]
		protected T Source;
		[SerializeField]
		private string SourceName;
		[Injected]
		protected T2 Source2;
		[SerializeField]
		private string Source2Name;
		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
				this.GetService(out Source, SourceName),
				this.GetService(out Source2, Source2Name));
		}
	}

	public abstract class UIText<T, T2, T3> : UIText
	{
		[Injected]
		protected T Source;
		[SerializeField]
		private string SourceName;
		[Injected]
		protected T2 Source2;
		[SerializeField]
		private string Source2Name;
		[Injected]
		protected T3 Source3;
		[SerializeField]
		private string Source3Name;

		protected override IEnumerable AwakeEx()
		{
			// All three lookups are passed to one WaitAll, so initialization finishes only when
			// every lookup is done.
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
			this.GetService(out Source, SourceName),
			this.GetService(out Source2, Source2Name),
			this.GetService(out Source3, Source3Name));
		}
	}
}
