/*
 * Generic CSButton bases that fill one, two or three dependency fields while the button awakens.
 * Each variant pairs a serialized name field with an [Injected] field of the matching type
 * parameter. Its AwakeEx yields a single WaitAll that combines the base class's AwakeEx with one
 * GetService call per dependency, each given its own name field.
 */
using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public abstract class CSButton<T> : CSButton
	{
		[SerializeField]
		private string SourceName;
		[Injected]
		protected T Source;
		override protected IEnumerable AwakeEx()
		{
			// The base initialization and the service lookup go to WaitAll together rather than
			// being yielded one after the other, so one yielded value stands for both.
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(), this.GetService(out this.Source, this.SourceName));
		}
	}

	public abstract class CSButton<T, T2> : CSButton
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

	public abstract class CSButton<T, T2, T3> : CSButton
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
}
