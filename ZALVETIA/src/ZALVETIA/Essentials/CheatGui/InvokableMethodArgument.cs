using System;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// One parameter's text input. Enums hold a name, bools "true" or "false".
	/// </summary>
	internal class InvokableMethodArgument
	{
		public readonly string argumentName;
		public readonly Type argumentType;
		public string argumentString;

		public InvokableMethodArgument( string argumentName, Type argumentType, string argumentString )
		{
			this.argumentName = argumentName;
			this.argumentType = argumentType;
			this.argumentString = argumentString;
		}
	}
}
