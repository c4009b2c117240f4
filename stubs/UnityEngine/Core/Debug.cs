// Stand-in for UnityEngine.Debug: every line goes to the console, the Application.RegisterLogCallback handler and Engine.Log.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class Debug
	{
		public static bool isDebugBuild { get { return Engine.IsEditor; } }

		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		/// <summary>
		/// The context object is dropped, while in Unity it lets the editor highlight that object.
		/// </summary>
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }

		public static void LogException(Exception exception)
		{
			Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			bool listened = Application.s_LogCallback != null || Engine.Log != null;
			Emit(text, listened ? new System.Diagnostics.StackTrace(2, false).ToString() : "", type);
		}

		static void Emit(string condition, string stackTrace, LogType type)
		{
			Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
			if (Application.s_LogCallback != null) Application.s_LogCallback(condition, stackTrace, type);
			if (Engine.Log != null) Engine.Log(condition, stackTrace, type);
		}
	}
}
