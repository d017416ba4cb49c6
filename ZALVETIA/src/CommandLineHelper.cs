using System;

/// <summary>
/// Reads "-name value" options from the command line the app was started with.
/// </summary>
public static class CommandLineHelper
{
	/// <summary>
	/// The process's command line; a host that starts the game in-process may set its own.
	/// </summary>
	public static string[] Arguments { get; set; } = Environment.GetCommandLineArgs();

	/// <summary>
	/// True when "-name" is followed by a value, which is written to value. The name matches
	/// without regard to case; otherwise value is left unchanged.
	/// </summary>
	public static bool GetParam(string name, ref string value)
	{
		for (int i = 0; i < Arguments.Length - 1; i++)
		{
			if (string.Equals(Arguments[i], "-" + name, StringComparison.OrdinalIgnoreCase))
			{
				value = Arguments[i + 1];
				return true;
			}
		}
		return false;
	}
}
