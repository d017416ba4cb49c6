using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	/// <summary>
	/// A binding whose data is computed from the data of the bindings named SourceName and
	/// Source2Name.
	/// </summary>
	public class Binding2ToBinding<T1, T2, TOut> : Binding<TOut>
	{
		[SerializeField]
		private string SourceName;
		[Injected]
		protected IBinding<T1> Source;

		[SerializeField]
		private string Source2Name;
		[Injected]
		protected IBinding<T2> Source2;

		protected override IEnumerable AwakeEx()
		{
			return WaitAll(base.AwakeEx(), GetService(out Source, SourceName), GetService(out Source2, Source2Name));
		}

		protected override TOut GetData()
		{
			return GetData(Source.Data, Source2.Data);
		}

		protected virtual TOut GetData(T1 a, T2 b)
		{
			throw new System.NotImplementedException();
		}
	}
}
