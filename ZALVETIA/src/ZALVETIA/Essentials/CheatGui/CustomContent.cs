using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// A [CheatGuiCustomContent] method that draws its own rows: Cursor F(Cursor) or
	/// Cursor F(Cursor, bool isRenderPass).
	/// </summary>
	internal class CustomContent
	{
		/// <summary>
		/// Null, with an error, when the method does not have one of the two signatures.
		/// </summary>
		internal static CustomContent TryConstruct( MethodInfo methodInfo, GameObject gameObject )
		{
			ParameterInfo[] parameters = methodInfo.GetParameters();
			bool valid = methodInfo.ReturnType == typeof( Cursor )
				&& (parameters.Length == 1 || (parameters.Length == 2 && parameters[1].ParameterType == typeof( bool )))
				&& parameters[0].ParameterType == typeof( Cursor );
			if (!valid)
			{
				CSDebug.LogError( "CheatGuiCustomContent " + methodInfo.Name + " must be Cursor " + methodInfo.Name + "(Cursor cursor[, bool isRenderPass])", gameObject );
				return null;
			}
			return new CustomContent( methodInfo );
		}

		public readonly MethodInfo methodInfo;

		CustomContent( MethodInfo methodInfo )
		{
			this.methodInfo = methodInfo;
		}
	}
}
