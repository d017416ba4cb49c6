/*
 * Binds an int to the selected primitive store using GetInt and SetInt.
 */
using System;

namespace ZALVETIA.GameSDK
{
	public class PersistentIntBindingValue : APersistentPrimitiveBindingValue<int>
	{
		protected override Action<string, int> SetSerializedValue => Storage.SetInt;
		protected override GetValue GetSerializedValue => Storage.GetInt;
	}
}
