using System;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// Shows a field or property in the cheat GUI. Value-type members get a row (editable when
	/// isWritable); reference-type members are listed as sub-components.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field | AttributeTargets.Property )]
	public class CheatGuiDisplayable : Attribute
	{
		public readonly bool isWritable;
		/// <summary>
		/// Whether the member is listed on components of a derived type.
		/// </summary>
		public readonly bool showWhenInherited;
		/// <summary>
		/// Whether the member is listed on components of the declaring type itself.
		/// </summary>
		public readonly bool showWhenDeclared;

		public CheatGuiDisplayable( bool isWritable = true, bool showWhenInherited = true, bool showWhenDeclared = true )
		{
			this.isWritable = isWritable;
			this.showWhenInherited = showWhenInherited;
			this.showWhenDeclared = showWhenDeclared;
		}
	}
}
