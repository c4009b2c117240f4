using System;
using System.IO;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public class PathUtil
	{
		/// <summary>
		/// Set only by Initialize; shared by every static method.
		/// </summary>
		private static AbstractGameApplication _application;

		public static void Initialize(AbstractGameApplication application)
		{
			_application = application;
		}

		public static string CombinePath(params string[] tokens)
		{
			string path = "";
			string[] array = tokens;
			foreach (string value in array)
			{
				if (string.IsNullOrEmpty(value))
				{
					continue;
				}
				path = Path.Combine(path, value);
			}
			if (tokens.Length > 0 && tokens[0].StartsWith("jar:file://") && !path.StartsWith("jar:file://"))
			{
				path = "jar:file://" + path;
			}
			else if (tokens.Length > 0 && tokens[0].StartsWith("file://") && !path.StartsWith("file://"))
			{
				path = "file://" + path;
			}
			return path;
		}

		public static string GetDataPath()
		{
			if (_application == null)
			{
				throw new Exception("PathUtil not initalized!");
			}
			return _application.GetDataPath();
		}

		public static string GetEpisodePath(string episode)
		{
			if (_application == null)
			{
				throw new Exception("PathUtil not initalized!");
			}
			return _application.GetEpisodeDataPath(episode);
		}

		public static string GetPackedEpisodePath(string episode, bool mainPackage)
		{
			if (_application == null)
			{
				throw new Exception("PathUtil not initalized!");
			}
			return _application.GetPackedEpisodeDataPath(episode, mainPackage);
		}

		/// <summary>
		/// Resolves to a "BonusContent" folder beside the data folder, e.g.
		/// "&lt;data&gt;/../BonusContent".
		/// </summary>
		public static string GetDeluxeContentPath()
		{
			if (_application == null)
			{
				throw new Exception("PathUtil not initalized!");
			}
			return CombinePath(_application.GetDataPath(), "..", "BonusContent");
		}

		public static string GetEpisodeResourcesFile(string episode)
		{
			// For episode "ep1": "<main packed path>/Resources/resources_ep1.data".
			return CombinePath(GetPackedEpisodePath(episode, true), "Resources", "resources_" + episode + ".data");
		}

		public static string GetUserPath()
		{
			if (_application == null)
			{
				throw new Exception("PathUtil not initialized");
			}
			return _application.GetUserPath();
		}

		public static string GetSavegameFolder()
		{
			return CombinePath(GetUserPath(), "savegames");
		}

		public static string GetUserPaymentPath()
		{
			return CombinePath(GetUserPath(), ".pm");
		}

		public static string GetLogicChapterPath(string episode, string chapter)
		{
			return CombinePath(GetEpisodePath(episode), "logic", chapter);
		}

		public static string GetDataChapterPath(string episode, string chapter)
		{
			// In the editor this returns an empty string instead of a chapter folder.
			if (UnityEngine.Application.isEditor)
			{
				return "";
			}
			return CombinePath(GetEpisodePath(episode), "Data", chapter);
		}

		public static string GetChapterVideoPath()
		{
			// Uses the application's current episode and chapter names.
			return GetChapterVideoPath(_application.GetCurrentEpisodeName(), _application.GetCurrentChapterName());
		}

		public static string GetChapterAnimationPath(string episode, string chapter)
		{
			return CombinePath(GetPackedEpisodePath(episode, true), "Animations", chapter);
		}

		public static string GetChapterVideoPath(string episode, string chapter)
		{
			// A missing episode or chapter falls back to the shared "common" folder, e.g. (null,
			// "ch1") gives "<common episode path>/video/ch1".
			if (string.IsNullOrEmpty(episode))
			{
				episode = "common";
			}
			if (string.IsNullOrEmpty(chapter))
			{
				chapter = "common";
			}
			return CombinePath(GetEpisodePath(episode), "video", chapter);
		}

		public static string GetChapterVideoAudioPath()
		{
			return GetChapterVideoAudioPath(_application.GetCurrentEpisodeName(), _application.GetCurrentChapterName());
		}

		public static string GetChapterVideoAudioPath(string episode, string chapter)
		{
			return GetChapterVideoAudioPath(episode, chapter, _application.Config.Data.SpeachLang);
		}

		public static string GetChapterVideoAudioPath(string episode, string chapter, string lang)
		{
			if (string.IsNullOrEmpty(episode))
			{
				episode = "common";
			}
			if (string.IsNullOrEmpty(chapter))
			{
				chapter = "common";
			}
			// Yields "<episode>/lang/<lang>/video/<chapter>".
			return CombinePath(GetEpisodePath(episode), "lang", lang, "video", chapter);
		}

		public static string GetLangBasePath()
		{
			return CombinePath(GetDataPath(), "lang");
		}

		public static string GetLangBasePath(string lang)
		{
			return CombinePath(GetLangBasePath(), lang);
		}

		public static string GetEpisodeLangPath(string episode)
		{
			return CombinePath(GetEpisodePath(episode), "lang");
		}

		public static string GetEpisodePackedLangPath(string episode)
		{
			if (_application == null)
			{
				throw new Exception("PathUtil not initalized!");
			}
			// Uses the non-main packed episode path, unlike the resources and animation paths.
			return CombinePath(GetPackedEpisodePath(episode, false), "lang");
		}

		public static string GetLangChapterSpeechPath(string episode, string chapter, string lang)
		{
			// The speech folder name carries the language suffix: ("ep1", "ch2", "en") gives
			// ".../lang/en/speech/ch2_en".
			return CombinePath(GetEpisodePackedLangPath(episode), lang, "speech", chapter + "_" + lang);
		}

		public static string GetLangChapterAssetPath(string episode, string chapter, string lang)
		{
			return CombinePath(GetEpisodeLangPath(episode), lang, "assets", chapter);
		}

		public static string GetLangChapterTextPath(string episode, string chapter)
		{
			// When the text language is set to Config.OFF_VALUE, the speech language's text folder
			// is used instead.
			return GetLangChapterTextPath(episode, chapter, (_application.Config.Data.TextLang == Config.OFF_VALUE) ? _application.Config.Data.SpeachLang : _application.Config.Data.TextLang);
		}

		public static string GetLangChapterTextPath(string episode, string chapter, string lang)
		{
			return CombinePath(GetEpisodeLangPath(episode), lang, "text", chapter);
		}
	}
}
