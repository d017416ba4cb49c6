/*
 * Warms up an assigned shader variant collection when the component is enabled, skipping it if it
 * is unset or already warm, and profiles the WarmUp call.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class PrewarmShaderVariantCollectionOnEnable : InitializationBehaviour
	{
		[SerializeField]
		ShaderVariantCollection collection;
		override protected void OnEnableEx()
		{
			base.OnEnableEx();
			if(this.collection == null)
			{
				return;
			}
			if(this.collection.isWarmedUp)
			{
				return;
			}
			using(TordeRelProfiling.Profile("PrewarmShaderVariantCollectionOnEnable " + this.collection.name))
			{
				this.collection.WarmUp();
			}
		}
	}
}
