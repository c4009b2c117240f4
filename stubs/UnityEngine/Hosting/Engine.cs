// Host side of the UnityEngine stand-in: paths, platform, the player loop's frame, reset, and what the game asked the device to do.
using System;
using System.IO;

namespace UnityEngine.Hosting
{
	public static partial class Engine
	{
		static string s_DataPath, s_StreamingAssetsPath, s_ResourcesPath, s_LevelsPath;

		public static Action<string, string, LogType> Log;

		public static string PersistentDataPath { get; set; } = Environment.CurrentDirectory;
		public static string DataPath { get { return s_DataPath ?? Path.Combine(PersistentDataPath, "Data"); } set { s_DataPath = value; } }
		public static string StreamingAssetsPath { get { return s_StreamingAssetsPath ?? Path.Combine(DataPath, "StreamingAssets"); } set { s_StreamingAssetsPath = value; } }
		public static string ResourcesPath { get { return s_ResourcesPath ?? Path.Combine(Path.Combine(PersistentDataPath, "Data"), "Resources"); } set { s_ResourcesPath = value; } }
		public static string LevelsPath { get { return s_LevelsPath ?? Path.Combine(Path.Combine(PersistentDataPath, "Data"), "Levels"); } set { s_LevelsPath = value; } }
		public static bool IsEditor { get; set; }
		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
		public static bool QuitRequested { get; set; }
		public static string OpenedUrl { get; set; }

		public static void Frame(float deltaSeconds) { PlayerLoop.Frame(deltaSeconds); }

		public static void Pause(bool paused) { PlayerLoop.SendAll("OnApplicationPause", paused); }

		public static void Reset() { PlayerLoop.Reset(); }
	}
}
