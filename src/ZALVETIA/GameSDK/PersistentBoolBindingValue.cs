/*
 * Binds a bool to the selected primitive store, reading with GetBool and writing with SetBool.
 */
using ZALVETIA.GameSDK.Profiles;
using System;

namespace ZALVETIA.GameSDK
{
	public class PersistentBoolBindingValue : APersistentPrimitiveBindingValue<bool>
	{
		protected override Action<string, bool> SetSerializedValue => Storage.SetBool;
		protected override GetValue GetSerializedValue => Storage.GetBool;
	}
}
