using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// A [CheatGuiDisplayable] property's row: the text shown last frame and the text typed for
	/// writing.
	/// </summary>
	internal class DisplayableProperty
	{
		/// <summary>
		/// Null when the property has no attribute, no getter, or the attribute hides it for this
		/// component.
		/// </summary>
		internal static DisplayableProperty TryConstruct( PropertyInfo property, bool inherited, GameObject gameObject )
		{
			var attribute = property.GetCustomAttribute<CheatGuiDisplayable>( true );
			if (attribute == null || !(inherited ? attribute.showWhenInherited : attribute.showWhenDeclared))
			{
				return null;
			}
			if (property.GetGetMethod( true ) == null)
			{
				CSDebug.LogError( "CheatGuiDisplayable property " + property.Name + " has no getter", gameObject );
				return null;
			}
			return new DisplayableProperty( property, attribute );
		}

		public readonly PropertyInfo property;
		public readonly CheatGuiDisplayable attribute;
		public string returnValueOfLastCall = "";
		public string writeValue = "";

		DisplayableProperty( PropertyInfo property, CheatGuiDisplayable attribute )
		{
			this.property = property;
			this.attribute = attribute;
		}
	}
}
