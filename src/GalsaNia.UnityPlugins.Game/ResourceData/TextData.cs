/*
 * Loads localized text from semicolon-separated CSV files and resolves keys against it. Three
 * tables are kept: language display names, a per-language base table, and a per-chapter table.
 * SetLanguage reloads both the base and chapter tables, while SetChapter reloads only the chapter
 * table. Lookups search the chapter table first, then the base table, then the language names, and
 * LocalizeString finally falls back to the TextPool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using LumenWorks.Framework.IO.Csv;

using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
	public class TextData
	{
		private ResourceManager _mgr;

		private Dictionary<string, string> _langsTable;
		private Dictionary<string, string> _baseTable;
		private Dictionary<string, string> _chapterTable;

		private string _currentLang;
		private string _currentEpisode;
		private string _currentChapter;

		public TextData (ResourceManager mgr)
		{
			_mgr = mgr;
			_langsTable = new Dictionary<string, string> ();
			_baseTable = new Dictionary<string, string> ();
			_chapterTable = new Dictionary<string, string> ();
		}
		/// <summary>
		/// Stores the first line of each language's info.txt under the key "lang_" + lang;
		/// languages without that file are skipped. Because Dictionary.Add throws on duplicate
		/// keys, a repeated language, or a second call, fails.
		/// </summary>
		public void InitLangsTable(string[] langs)
		{
			foreach(string lang in langs)
			{
				string filename = PathUtil.CombinePath(PathUtil.GetLangBasePath(), lang, "info.txt");
	            
				if(File.Exists(filename))
				{
					using(StreamReader sr = new StreamReader(filename)) {
						string name = sr.ReadLine();
						_langsTable.Add("lang_" + lang, name);
					}
				}
			}
		}
		public void SetLanguage (string lang)
		{
			_currentLang = lang;
			UpdateBaseTable ();
			UpdateChapterTable ();
		}

		public void SetChapter (string episode, string chapter)
		{
			_currentEpisode = episode;
			_currentChapter = chapter;
			UpdateChapterTable ();
		}

		private void UpdateBaseTable ()
		{
			_baseTable = ParseLoca(PathUtil.CombinePath(PathUtil.GetLangBasePath(), _currentLang,
				"loca.csv"));
		}

		private void UpdateChapterTable ()
		{
			// Builds the path from the current episode, language and chapter, so it depends on
			// fields set by both SetLanguage and SetChapter.
			_chapterTable = ParseLoca (PathUtil.CombinePath (PathUtil.GetEpisodeLangPath(_currentEpisode), _currentLang, "text", _currentChapter+".csv"));
		}

		/// <summary>
		/// Returns an empty table rather than null when the file is missing. Only records with
		/// exactly two fields (key;text) are kept, and a later duplicate key overwrites the earlier
		/// one.
		/// </summary>
		private Dictionary<string, string> ParseLoca (string filename)
		{
			Dictionary<string, string> table = new Dictionary<string, string> ();
			string[] line;
			if (File.Exists (filename)) {
				using (StreamReader s = new StreamReader (filename, Encoding.UTF8)) {
					using (CsvReader reader = new CsvReader (s, false, ';')) {
						using (CsvReader.RecordEnumerator enumerator = reader.GetEnumerator()) {
							while (enumerator.MoveNext()) {
								line = enumerator.Current;
								if (line.Length == 2) {
									string name = line [0];
									string text = line [1];
									if (!table.ContainsKey (name))
										table.Add (name, text);
									else
										table [name] = text;
								}
							}
						}
						s.Close ();
					}
				}
			}

			return table;
		}

		/// <summary>
		/// For example, a key found in no table and no pool comes back as "LOC_" + key, so "intro"
		/// yields "LOC_intro".
		/// </summary>
		public string LocalizeString (string key)
		{
			if (_chapterTable != null && _chapterTable.ContainsKey (key))
				return _chapterTable [key];
			else if (_baseTable != null && _baseTable.ContainsKey (key))
				return _baseTable [key];
			else if (_langsTable != null && _langsTable.ContainsKey (key))
				return _langsTable [key];
			else 
			{
				if (PoolManager.Instance.HasPool<TextPool> ()) {
					TextPool pool = PoolManager.Instance.GetPool<TextPool> ();
					TextAsset asset = pool.GetTypedAssetById (key);
					if (asset != null)
						return asset.Content;
				}
			}
			return "LOC_" + key;   
		}

		/// <summary>
		/// Collects texts whose keys start with any of the given prefixes. A key matching two
		/// prefixes is added twice. Base-table keys already taken from the chapter table are
		/// skipped, so chapter text wins. Output order follows dictionary enumeration.
		/// </summary>
		public string[] LocalizeStrings(params string[] starts) 
		{
			List<string> list = new List<string>();
			List<string> keys = new List<string>();

			if (_chapterTable != null) 
			{
				foreach (string t in _chapterTable.Keys)
				{
					string key = t;

					foreach(string s in starts)
					{
						string start = s;
						if(key.StartsWith(start))
						{
							list.Add(_chapterTable [key]);
							keys.Add(key);
						}
					}
				}
			}

			if (_baseTable != null)
			{
				foreach (string t in _baseTable.Keys) 
				{
					string key = t;
					if(!keys.Contains(key))
					{
						foreach(string s in starts)
						{
							string start = s;
							if(key.StartsWith(start))
								list.Add(_baseTable [key]);
						}
					}
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// With override "x" and asset id "door", the key "door_x" is used if any table has it.
		/// After that only the chapter table is consulted (the base table is not), then the asset's
		/// own Content.
		/// </summary>
		public string LocalizeAsset (TextAsset asset)
		{
			if (asset == null)
				return "MISSING ASSET";
			else if (_mgr.HasResourceOverride () && HasKey (asset.Id + "_" + _mgr.GetResourceOverride ()))
				return LocalizeString (asset.Id + "_" + _mgr.GetResourceOverride ());
			else if (_chapterTable != null && _chapterTable.ContainsKey (asset.Id))
				return _chapterTable [asset.Id];
			else if (asset.Content != null)
				return asset.Content;
			else
				return "LOC_" + asset.Id;
		}

		public bool HasKey (string key)
		{
			if (_chapterTable != null && _chapterTable.ContainsKey (key))
				return true;
			else if (_baseTable != null && _baseTable.ContainsKey (key))
				return true;
			else if (_langsTable != null && _langsTable.ContainsKey (key))
				return true;
			return false;
		}
	}
}
