using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// A [CheatGuiInvokable] method's row: its argument inputs and the text of its last result.
	/// </summary>
	internal class InvokableMethod
	{
		/// <summary>
		/// Null when the method has no attribute, the attribute hides it for this component, or an
		/// argument cannot be typed in as text.
		/// </summary>
		internal static InvokableMethod TryConstruct( MethodInfo methodInfo, bool inherited, GameObject gameObject )
		{
			var attribute = methodInfo.GetCustomAttribute<CheatGuiInvokableAttribute>( true );
			if (attribute == null || !(inherited ? attribute.showWhenInherited : attribute.showWhenDeclared))
			{
				return null;
			}

			var arguments = new List<InvokableMethodArgument>();
			foreach (ParameterInfo parameter in methodInfo.GetParameters())
			{
				Type type = parameter.ParameterType;
				if (!StringObjectConverter.CanConvert( type ))
				{
					CSDebug.LogError( "CheatGuiInvokable " + methodInfo.Name + ": argument " + parameter.Name + " of type " + type.Name + " cannot be entered", gameObject );
					return null;
				}
				// Optional parameters start with their default, enums with their first name.
				object initial = parameter.HasDefaultValue ? parameter.DefaultValue
					: type.IsEnum ? Enum.GetValues( type ).GetValue( 0 )
					: type.IsValueType ? Activator.CreateInstance( type ) : null;
				string text = type == typeof( bool ) ? ((bool)initial ? "true" : "false") : StringObjectConverter.ConvertObject( initial );
				arguments.Add( new InvokableMethodArgument( parameter.Name, type, text ) );
			}
			return new InvokableMethod( methodInfo, arguments );
		}

		public readonly MethodInfo methodInfo;
		public readonly Type returnType;
		public readonly IEnumerable<InvokableMethodArgument> arguments;
		public string returnValueOfLastCall = "";

		/// <summary>
		/// The argument texts converted to the parameter types, in parameter order.
		/// </summary>
		public object[] Arguments => arguments.Select( x => StringObjectConverter.ConvertString( x.argumentString, x.argumentType ) ).ToArray();

		InvokableMethod( MethodInfo methodInfo, List<InvokableMethodArgument> arguments )
		{
			this.methodInfo = methodInfo;
			this.returnType = methodInfo.ReturnType;
			this.arguments = arguments;
		}
	}
}
