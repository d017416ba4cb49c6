/*
 * Formats a bound float as text with a serialized format string, or yields null when the source is
 * unbound.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class FloatToStringBinding : BindingToBinding<float, string>
	{
		[SerializeField]
		private string toStringParams = "";

		protected override string GetData()
		{
			if(!Source.IsBound)
				return null;

			// The empty default format gives float's general formatting.
			return Source.Data.ToString(toStringParams);
		}
	}
}
