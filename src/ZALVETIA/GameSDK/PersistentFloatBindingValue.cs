/*
 * Binds a float to the selected primitive store using GetFloat and SetFloat.
 */
using System;

namespace ZALVETIA.GameSDK
{
	public class PersistentFloatBindingValue : APersistentPrimitiveBindingValue<float>
	{
		protected override Action<string, float> SetSerializedValue => Storage.SetFloat;
		protected override GetValue GetSerializedValue => Storage.GetFloat;
	}
}
