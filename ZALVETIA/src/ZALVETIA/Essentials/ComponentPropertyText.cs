/*
 * Shows the value of a named property read by reflection from an inspector-assigned Unity object,
 * rebuilding the text every frame through UpdateText.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class ComponentPropertyText : UIText
	{
		[SerializeField]
		private string propertyName = "";
		[SerializeField]
		private string pattern = "{0}";
		[SerializeField]
		UnityEngine.Object unityObj;
		private void Update()
		{
			this.UpdateText();
		}
		override protected string GetText()
		{
			object value;
			if(this.unityObj == null)
			{
				return "N/A";
			}
			// Both public and non-public instance properties are found; a missing object or
			// property yields "N/A" instead of throwing.
			PropertyInfo property = this.unityObj.GetType().GetProperty(this.propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if(property == null)
			{
				return "N/A";
			}
			value = property.GetValue(this.unityObj);
			// Only the literal {0} is substituted, so the pattern "HP: {0}" with value 5 gives
			// "HP: 5", and any other braces pass through unchanged.
			return this.pattern.Replace("{0}", Convert.ToString(value));
		}
	}
}
