/*
 * Wraps Unity's Debug.Log, LogWarning and LogError so that each message starts with the caller's
 * file name and line number, which the compiler fills in through caller-info attributes. Format
 * also adds the frame count, but only when the current SynchronizationContext equals the one
 * captured for the main thread. On any other context the frame number is left out.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;


public static class CSDebug
{
	#region Private Vars
	/// <summary>
	/// The initializer captures whatever context is current when the class is first touched, which
	/// may not be the main thread's, so the hook below overwrites it at load.
	/// </summary>
	private static SynchronizationContext mainThreadContext = SynchronizationContext.Current;		//- WORKAROUND: many Unity API functions cannot be accessed from background threads
	#endregion

	#region Hooks
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void CaptureMainThreadContext()
	{
		// SubsystemRegistration runs on the main thread before any scene loads, so later
		// comparisons in Format test against the main thread's context.
		mainThreadContext = SynchronizationContext.Current;
	}
	#endregion
	
	public static void Log(string logMsg, Object context = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
	{
		// Log strips the extension, while LogWarning and LogError keep it.
		var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
		Debug.Log(Format(logMsg, lineNumber, fileName), context);
	}
	
	public static void LogWarning(string logMsg, Object context = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
	{
		var fileName = System.IO.Path.GetFileName(filePath);
		Debug.LogWarning(Format(logMsg, lineNumber, fileName), context);
	}

	public static void LogError(string logMsg, Object context = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
	{
		var fileName = System.IO.Path.GetFileName(filePath);
		Debug.LogError(Format(logMsg, lineNumber, fileName), context);
	}
	
	private static string Format(string logMsg, int lineNumber, string fileName)
	{
		//- WORKAROUND: Unity's Time.frameCount acts strange when called from background threads
		if (SynchronizationContext.Current == mainThreadContext)
		{
			return $"[F:{Time.frameCount}] {fileName}:{lineNumber}: {logMsg}";
		}
		else
		{
			return $"{fileName}:{lineNumber}: {logMsg}";
		}
	}
}
