using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// Turns values into the text the cheat GUI shows and typed text back into values: strings,
	/// numbers and bools (invariant culture), enums by name, and vectors and colours as
	/// "(x, y, z)".
	/// </summary>
	public static class StringObjectConverter
	{
		public static bool CanConvert( Type type )
		{
			return type == typeof( string ) || type.IsEnum || type.IsPrimitive || type == typeof( decimal )
				|| type == typeof( Vector2 ) || type == typeof( Vector3 ) || type == typeof( Vector4 ) || type == typeof( Color );
		}

		/// <summary>
		/// Null gives "".
		/// </summary>
		public static string ConvertObject( object value )
		{
			switch (value)
			{
				case null:
					return "";
				case string text:
					return text;
				case Vector2 v:
					return Join( v.x, v.y );
				case Vector3 v:
					return Join( v.x, v.y, v.z );
				case Vector4 v:
					return Join( v.x, v.y, v.z, v.w );
				case Color c:
					return Join( c.r, c.g, c.b, c.a );
				case IFormattable formattable:
					return formattable.ToString( null, CultureInfo.InvariantCulture );
			}
			return value.ToString();
		}

		/// <summary>
		/// Throws when the text does not parse as the type.
		/// </summary>
		public static object ConvertString( string text, Type type )
		{
			if (type == typeof( string ))
			{
				return text;
			}
			if (type.IsEnum)
			{
				return Enum.Parse( type, text, true );
			}
			if (type == typeof( Vector2 ) || type == typeof( Vector3 ) || type == typeof( Vector4 ) || type == typeof( Color ))
			{
				float[] v = text.Trim().TrimStart( '(' ).TrimEnd( ')' ).Split( ',' ).Select( CultureNeutralParse.Float ).ToArray();
				if (type == typeof( Vector2 ))
				{
					return new Vector2( v[0], v[1] );
				}
				if (type == typeof( Vector3 ))
				{
					return new Vector3( v[0], v[1], v[2] );
				}
				if (type == typeof( Vector4 ))
				{
					return new Vector4( v[0], v[1], v[2], v[3] );
				}
				return new Color( v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f );
			}
			return Convert.ChangeType( text.Trim(), type, CultureInfo.InvariantCulture );
		}

		private static string Join( params float[] values )
		{
			return "(" + string.Join( ", ", values.Select( x => x.ToString( CultureInfo.InvariantCulture ) ) ) + ")";
		}
	}
}
