/*
 * Exposes a static IsBuilding flag, which as written always reports false whatever the process
 * state.
 */
using System.Diagnostics;

public static class BuildConfiguratorUtils
{
	private static string key;
	private static string Key
	{
		get
		{
			return key ?? (key = "BuildConfiguratorIsBuilding_" + Process.GetCurrentProcess().Id);
		}
	}

	public static bool IsBuilding
	{
		get
		{
			return false;
		}
	}
}
