using UnityEngine;


//it was not necessary to have a namespace for those methods, or we might have to add a using to every class when referencing those methods
public static class NonNamespaceExtensionMethods
{
	public static bool IsNull<T>(this T obj) where T : class
	{
		if (obj == null) return true;
		// A destroyed Unity object is not reference-null. The cast makes Unity's overloaded ==
		// report it as null.
		if (obj is Object)
		{
			var o = (Object)(object)obj;
			return o == null;
		}
		return false;
	}
}
