/*
 * Binds data read from an injected service: AwakeEx waits for both the base setup and the lookup
 * of the service named by SourceName, then GetData passes that service to the overridable
 * GetData(TService).
 */
using System.Collections;

using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class ServiceToBinding<TService, TData> : Binding<TData> where TService : class, IDependencyObject
	{
		[SerializeField]
		private string SourceName;
		
		[Injected]
		protected TService Source;

		protected override IEnumerable AwakeEx()
		{
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                this.GetService<TService>(out Source, SourceName, false, true, true)
                );
        }

		protected override TData GetData()
		{
			return GetData(Source);
		}

		/// <summary>
		/// Subclasses must override this; the base version throws.
		/// </summary>
		protected virtual TData GetData(TService source)
		{
			throw new System.NotImplementedException();
		}
	}
}
