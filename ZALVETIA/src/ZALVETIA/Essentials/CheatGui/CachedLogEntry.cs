using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// One captured log message with the text and height the log panel caches for it.
	/// </summary>
	public class CachedLogEntry
	{
		public string logMessage;
		public string stackTrace;
		public LogType logMessageType;
		public string cachedText;
		public float cachedHeight;

		/// <summary>
		/// The type and message; errors, assertions and exceptions add their stack trace.
		/// </summary>
		public void BuildDisplay()
		{
			cachedText = "[" + logMessageType + "] " + logMessage;
			if (logMessageType != LogType.Log && logMessageType != LogType.Warning && !string.IsNullOrEmpty( stackTrace ))
			{
				cachedText += "\n" + stackTrace.TrimEnd();
			}
		}
	}
}
