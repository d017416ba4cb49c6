/*
 * Turns a bound int into text, adding a serialized offset first.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class IntToStringBinding : BindingToBinding<int, string>
	{
		[SerializeField]
		[Tooltip("i.e. Source (int-Binding) is 0-based index and we want the returned string tobe offset by +1 so we can use it in text (i.e. UI Slot-Names)")]
		private int offset;

		protected override string GetData()
		{
			// Yields null when the source is unbound.
			if(!Source.IsBound)
				return null;
			
			// The offset is added before formatting: Data 0 with offset 1 gives "1".
			return (Source.Data + offset).ToString();
		}
	}
}
