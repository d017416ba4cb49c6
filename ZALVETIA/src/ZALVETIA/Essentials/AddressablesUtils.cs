using System;
using System.Linq;

#if ADDRESSABLE_ASSETS_EXIST_CB61CF5489724DD2BBF3A9157B375510
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
#endif


namespace ZALVETIA.Essentials
{
	public static class AddressablesUtils
	{
		public static bool DoesAddressableResourceExists(string key)
		{
#if ADDRESSABLE_ASSETS_EXIST_CB61CF5489724DD2BBF3A9157B375510
			if (Addressables.ResourceLocators.Any(r => r.Keys.Contains(key)))
			{
				return true;
			}
#endif
		    

			return false;
		}
	}
}
