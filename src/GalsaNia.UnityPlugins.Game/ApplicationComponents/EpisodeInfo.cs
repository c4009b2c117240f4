/*
 * Holds one episode's metadata. FromXml fills the next-episode link, lock flag, version and
 * chapter list from the episode document. UpdateStatus and UpdateLanguages then refresh
 * availability from config and the installed languages from disk. Chapter lookups work on the
 * array FromXml builds, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	public class EpisodeInfo
	{
		public string Id { get; private set; }
		public bool Locked { get; private set; }
		public string NextEpisode { get; set; }
		public string Version { get; private set; }
		
		#region Status

		public virtual EpisodeStatus Status { get; set; }

		#endregion

		#region Chapters

		public ChapterInfo[] Chapters { get; private set; }

		#endregion

		public string[] SpeechLanguages { get; protected set; }
		public string[] TextLanguages { get; protected set; }
		
		public EpisodeInfo (string id) 
		{
			Id = id;
			Locked = false;
			NextEpisode = "";
		}

		/// <summary>
		/// Returns null when no chapter has that name.
		/// </summary>
		public ChapterInfo GetChapterByName (string name)
		{
			return Array.Find (Chapters, delegate (ChapterInfo c) {
				return c.ChapterName == name;
			});
		}

		public virtual void FromXml (XmlDocument doc)
		{
			XmlElement root = doc.DocumentElement;

			XmlElement chaptersNode = root.SelectSingleNode ("chapters") as XmlElement;
			if (root.HasAttribute ("next")) {
				NextEpisode = root.GetAttribute ("next");
			}

			if (root.HasAttribute ("locked")) {
				// bool.Parse accepts only true or false, ignoring case, and throws on any other
				// text.
				Locked = bool.Parse (root.GetAttribute ("locked"));
			}

			if (root.HasAttribute ("version")) {
				Version = root.GetAttribute ("version");
			}

			List<ChapterInfo> tmpList = new List<ChapterInfo> ();
			// Chapters keep document order, which TryGetNextChapter relies on for sequencing.
			foreach (XmlElement chapterNode in root.SelectNodes("chapters/chapter")) {

				ChapterInfo chapterInfo = new ChapterInfo ();
				chapterInfo.FromXml (chapterNode);

				tmpList.Add(chapterInfo);
			}
			Chapters = tmpList.ToArray ();
		}

		public virtual void UpdateStatus (AbstractGameApplication application)
		{
			if (application.Config.IsEpisodeAvailable (Id))
			{
				UnityEngine.Debug.Log ("episode '" + Id + "' is now available!");
				Status = EpisodeStatus.Installed;
			} else 
			{
				Status = EpisodeStatus.Unavailable;
				UnityEngine.Debug.Log ("episode '" + Id + "' is not available!");
			}
		}

		public virtual bool TryGetNextChapter (string currentChapterName, out ChapterInfo nextChapter)
		{
			// An unknown name gives idx -1, so the first chapter is returned. For the last
			// chapter, idx+1 equals Length and the result is false.
			int idx = Array.FindIndex (Chapters, chapter => chapter.ChapterName == currentChapterName);
			if (idx+1 < Chapters.Length)
			{
				nextChapter = Chapters [idx + 1];
				return true;
			} else
			{
				nextChapter = null;
				return false;
			}
		}

		public virtual void UpdateLanguages (AbstractGameApplication Application)
		{
			// Look in the language directories to see, if the language is present
			List<string> speechLanguages = new List<string> ();
			List<string> textLanguages = new List<string> ();

			
			// Each subdirectory of the episode language path is treated as a language code. For
			// example, en/speech, en/text and fr/text give speech [en] and text [en, fr].
			var dirInfo = new DirectoryInfo (PathUtil.GetEpisodeLangPath (Id));
			if (dirInfo.Exists)
			{
				foreach (var langDir in dirInfo.GetDirectories ())
				{
					if (Directory.Exists (PathUtil.CombinePath (langDir.FullName, "speech")))
						speechLanguages.Add (langDir.Name);

					if (Directory.Exists (PathUtil.CombinePath (langDir.FullName, "text")))
						textLanguages.Add (langDir.Name);
				}
			}

			SpeechLanguages = speechLanguages.ToArray ();
			TextLanguages = textLanguages.ToArray ();
		}

		internal bool HasSpeechLang (string lang)
		{
			if (SpeechLanguages.Length == 0)
				return false;

			return Array.Exists (SpeechLanguages, l => l == lang);
		}

		internal bool HasTextLang (string lang)
		{
			// German text counts as present regardless of what UpdateLanguages found.
			if (lang == "de")
				return true;
			else if (TextLanguages.Length == 0)
				return false;

			return Array.Exists (TextLanguages, l => l == lang);
		}
		
	}
}
