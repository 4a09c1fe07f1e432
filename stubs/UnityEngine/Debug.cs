// Stand-in for Unity's Debug: log lines "[t=<game time>] message" to stdout, passed on to Application.RegisterLogCallback's handler.
using System;
using System.Globalization;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public sealed class Debug
	{
		static readonly object s_lock = new object();

		/// <summary>
		/// Plain logs pass the callback an empty stack trace, whereas Unity passes the caller's
		/// stack.
		/// </summary>
		public static void Log(object message) { Write(LogType.Log, message, ""); }
		/// <summary>
		/// The context argument is ignored here and in LogWarning and LogError; Unity links the log
		/// entry to that object.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message, ""); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), ""); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, ""); }
		public static void LogError(object message) { Write(LogType.Error, message, ""); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, ""); }
		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			string[] frames = (exception.StackTrace ?? "").Split('\n');
			string trace = string.Join("\n", Array.FindAll(frames, f => !f.Contains("System.Reflection.") && !f.Contains("InvokeStub_")));
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, trace);
		}

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			lock (s_lock)
			{
				Console.WriteLine("[t=" + Time.time.ToString("0.000", CultureInfo.InvariantCulture) + "] " + prefix + text
					+ (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
			}
			Application.LogCallback handler = Application.s_logCallback;
			try
			{
				if (handler != null) handler(text, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.WriteLine("[log callback] " + e);
			}
		}
	}
}
