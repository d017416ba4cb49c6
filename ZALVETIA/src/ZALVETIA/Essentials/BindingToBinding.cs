using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	/// <summary>
	/// A binding whose data is computed from the data of the binding named SourceName.
	/// </summary>
	public class BindingToBinding<TIn, TOut> : Binding<TOut>
	{
		[SerializeField]
		private string SourceName;

		[Injected]
		protected IBinding<TIn> Source;

		protected override IEnumerable AwakeEx()
		{
			return WaitAll(base.AwakeEx(), GetService(out Source, SourceName));
		}

		protected override TOut GetData()
		{
			return GetData(Source.Data);
		}

		protected virtual TOut GetData(TIn source)
		{
			throw new System.NotImplementedException();
		}
	}
}
