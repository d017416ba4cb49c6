using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// A [CheatGuiDisplayable] field's row: the text shown last frame and the text typed for
	/// writing.
	/// </summary>
	internal class DisplayableField
	{
		/// <summary>
		/// Null when the field has no attribute or the attribute hides it for this component.
		/// </summary>
		internal static DisplayableField TryConstruct( FieldInfo field, bool inherited, GameObject gameObject )
		{
			var attribute = field.GetCustomAttribute<CheatGuiDisplayable>( true );
			if (attribute == null || !(inherited ? attribute.showWhenInherited : attribute.showWhenDeclared))
			{
				return null;
			}
			return new DisplayableField( field, attribute );
		}

		public readonly FieldInfo field;
		public readonly CheatGuiDisplayable attribute;
		public string returnValueOfLastCall = "";
		public string writeValue = "";

		DisplayableField( FieldInfo field, CheatGuiDisplayable attribute )
		{
			this.field = field;
			this.attribute = attribute;
		}
	}
}
