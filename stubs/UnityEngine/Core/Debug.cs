// Stands in for Unity's UnityEngine.Debug, ILogger/ILogHandler/Logger and LogType: messages go to the
// console with their type as prefix and to Application.logMessageReceived(Threaded).
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum LogOption
    {
        None = 0,
        NoStacktrace = 1
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }

        bool logEnabled { get; set; }

        LogType filterLogType { get; set; }

        bool IsLogTypeAllowed(LogType logType);

        void Log(LogType logType, object message);

        void Log(LogType logType, object message, Object context);

        void Log(LogType logType, string tag, object message);

        void Log(LogType logType, string tag, object message, Object context);

        void Log(object message);

        void Log(string tag, object message);

        void Log(string tag, object message, Object context);

        void LogWarning(string tag, object message);

        void LogWarning(string tag, object message, Object context);

        void LogError(string tag, object message);

        void LogError(string tag, object message, Object context);

        void LogFormat(LogType logType, string format, params object[] args);

        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
            logEnabled = true;
            filterLogType = LogType.Log;
        }

        public ILogHandler logHandler { get; set; }

        public bool logEnabled { get; set; }

        public LogType filterLogType { get; set; }

        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled)
            {
                return false;
            }
            if (logType == LogType.Exception)
            {
                return true;
            }
            return filterLogType == LogType.Exception || logType <= filterLogType;
        }

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        private static string Tagged(string tag, object message) => tag + ": " + Text(message);

        public void Log(LogType logType, object message) => Emit(logType, message, null);

        public void Log(LogType logType, object message, Object context) => Emit(logType, message, context);

        private void Emit(LogType logType, object message, Object context)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, "{0}", Text(message));
            }
        }

        public void Log(LogType logType, string tag, object message) => Emit(logType, Tagged(tag, message), null);

        public void Log(LogType logType, string tag, object message, Object context) => Emit(logType, Tagged(tag, message), context);

        public void Log(object message) => Emit(LogType.Log, message, null);

        public void Log(string tag, object message) => Emit(LogType.Log, Tagged(tag, message), null);

        public void Log(string tag, object message, Object context) => Emit(LogType.Log, Tagged(tag, message), context);

        public void LogWarning(string tag, object message) => Emit(LogType.Warning, Tagged(tag, message), null);

        public void LogWarning(string tag, object message, Object context) => Emit(LogType.Warning, Tagged(tag, message), context);

        public void LogError(string tag, object message) => Emit(LogType.Error, Tagged(tag, message), null);

        public void LogError(string tag, object message, Object context) => Emit(LogType.Error, Tagged(tag, message), context);

        public void LogFormat(LogType logType, string format, params object[] args) => LogFormat(logType, null, format, args);

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, format, args);
            }
        }

        public void LogException(Exception exception) => LogException(exception, null);

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, context);
            }
        }
    }

    /// <summary>Writes to the console and raises Application's log events.</summary>
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            // Log and Warning messages carry an empty stack trace here, including what
            // Application.RaiseLog passes on, while Unity by default records a script stack trace
            // for these types too.
            string stackTrace = logType == LogType.Log || logType == LogType.Warning ? "" : new StackTrace(3, false).ToString();
            Write(logType, message, stackTrace);
        }

        public void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                return;
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType logType, string message, string stackTrace)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine("[" + logType + "] " + message);
                if (logType == LogType.Exception && stackTrace.Length > 0)
                {
                    Console.Out.WriteLine(stackTrace);
                }
            }
            Application.RaiseLog(message, stackTrace, logType);
        }
    }

    public static class Debug
    {
        private static readonly ILogger s_Logger = new Logger(new ConsoleLogHandler());

        /// <summary>
        /// Always false in this stub, while Unity returns true in the Editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);

        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);

        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, format, args);

        public static void LogFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Log, context, format, args);

        /// <summary>
        /// logOptions is ignored here, so NoStacktrace changes nothing, while Unity leaves the
        /// stack trace out of the message.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => s_Logger.LogFormat(logType, context, format, args);

        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);

        public static void LogWarningFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, format, args);

        public static void LogWarningFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, context, format, args);

        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);

        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);

        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, format, args);

        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Error, context, format, args);

        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);

        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                s_Logger.Log(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, Object context)
        {
            if (!condition)
            {
                s_Logger.Log(LogType.Assert, (object)"Assertion failed", context);
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                s_Logger.Log(LogType.Assert, message);
            }
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                s_Logger.Log(LogType.Assert, message);
            }
        }

        public static void Assert(bool condition, object message, Object context)
        {
            if (!condition)
            {
                s_Logger.Log(LogType.Assert, (object)message, context);
            }
        }

        public static void Assert(bool condition, string message, Object context)
        {
            if (!condition)
            {
                s_Logger.Log(LogType.Assert, (object)message, context);
            }
        }

        /// <summary>
        /// The DrawLine overloads draw nothing in this stub, while in Unity the line shows in the
        /// Scene view, and in the Game view when gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        /// <summary>
        /// Does nothing here, while in Unity it pauses the Editor.
        /// </summary>
        public static void Break()
        {
        }
    }
}
