// Stand-in for the Unity engine: UnityEngine.Debug. Warnings and errors go to standard error (and to
// Application.logMessageReceived); plain logs only when the UNITY_LOG environment variable is set.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		static readonly bool sVerbose = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_LOG"));

		public static bool isDebugBuild
		{
			// Always true here; Unity gives false in non-development player builds.
			get { return true; }
		}

		internal static void Write(LogType type, string message, string stackTrace)
		{
			if (type != LogType.Log || sVerbose)
			{
				Console.Error.WriteLine("[" + type + "] " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
			}
			Application.RaiseLog(message, stackTrace, type);
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message == null ? "Null" : message.ToString(), "");
		}

		public static void Log(object message, Object context)
		{
			// The context is dropped; Unity links the message to that object in the Console.
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message == null ? "Null" : message.ToString(), "");
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message == null ? "Null" : message.ToString(), "");
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Write(LogType.Assert, "Assertion failed", "");
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Write(LogType.Assert, message == null ? "Assertion failed" : message.ToString(), "");
			}
		}
	}
}
