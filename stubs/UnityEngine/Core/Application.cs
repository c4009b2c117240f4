// Stand-in for UnityEngine.Application (Unity 4 API): paths and platform from the host, levels, log callback, quit.
using System.Globalization;
using System.IO;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback s_LogCallback;
		internal static string s_LoadedLevelName = "";

		public static string dataPath { get { return Engine.DataPath; } }
		public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
		public static string streamingAssetsPath { get { return Engine.StreamingAssetsPath; } }
		public static bool isEditor { get { return Engine.IsEditor; } }
		public static RuntimePlatform platform { get { return Engine.Platform; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo c = CultureInfo.CurrentUICulture;
				while (!c.Parent.Equals(CultureInfo.InvariantCulture) && !c.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
				SystemLanguage lang;
				return System.Enum.TryParse(c.EnglishName, out lang) ? lang : SystemLanguage.Unknown;
			}
		}

		public static string loadedLevelName { get { return s_LoadedLevelName; } }

		public static int levelCount { get { return Directory.Exists(Engine.LevelsPath) ? Directory.GetFiles(Engine.LevelsPath, "*.unity.xml").Length : 0; } }

		public static void LoadLevel(string name) { PlayerLoop.LoadLevel(name); }

		public static AsyncOperation LoadLevelAsync(string levelName) { return PlayerLoop.LoadLevel(levelName); }

		public static void Quit() { Engine.QuitRequested = true; }

		/// <summary>
		/// Logs the URL and records it in Engine.OpenedUrl instead of opening it as Unity does.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
			Engine.OpenedUrl = url;
		}

		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }

		/// <summary>
		/// Neither overload writes a file, while Unity saves a PNG screenshot.
		/// </summary>
		public static void CaptureScreenshot(string filename) { }

		public static void CaptureScreenshot(string filename, int superSize) { }
	}
}
