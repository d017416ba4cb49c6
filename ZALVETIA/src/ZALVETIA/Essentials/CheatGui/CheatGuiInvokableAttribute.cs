using System;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// Lists a method in the cheat GUI with an input per argument and an invoke button. Used as
	/// [CheatGuiInvokable].
	/// </summary>
	[AttributeUsage( AttributeTargets.Method )]
	public class CheatGuiInvokableAttribute : Attribute
	{
		/// <summary>
		/// Whether the method is listed on components of a derived type.
		/// </summary>
		public readonly bool showWhenInherited;
		/// <summary>
		/// Whether the method is listed on components of the declaring type itself.
		/// </summary>
		public readonly bool showWhenDeclared;

		public CheatGuiInvokableAttribute( bool showWhenInherited = true, bool showWhenDeclared = true )
		{
			this.showWhenInherited = showWhenInherited;
			this.showWhenDeclared = showWhenDeclared;
		}
	}
}
