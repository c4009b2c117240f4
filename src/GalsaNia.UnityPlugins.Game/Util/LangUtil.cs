/*
 * Reads a language manifest of langs/lang elements, each with an id, an optional speech attribute
 * and integer identifier children, and maps a numeric system language to default speech and text
 * languages. A missing file leaves the list empty, so the defaults return the fallback.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public class LangUtil
	{
		private List <LangInfo> _languages = new List <LangInfo>();

		public LangUtil(string manifestFilename)
		{
			if (File.Exists(manifestFilename))
			{
				XmlDocument langFile = new XmlDocument();
				using (StreamReader reader = File.OpenText(manifestFilename))
				{
					langFile.Load(reader);
					reader.Close();
				}

				foreach (XmlElement langElement in langFile.SelectNodes("langs/lang"))
				{
					LangInfo li = new LangInfo();
					li.id = langElement.GetAttribute("id");
					// Only the attribute's presence counts, so speech="false" still marks a speech
					// language.
					li.speech = langElement.HasAttribute("speech");

					foreach (XmlElement identifierElement in langElement.SelectNodes("identifier"))
						li.identifiers.Add(int.Parse(identifierElement.InnerText));

					_languages.Add(li);
				}
			}
		}

		public string GetSpeechDefault(int systemLang, string fallback = "en")
		{
			// The first matching entry wins; e.g. a speech entry de with identifier 7 makes
			// GetSpeechDefault(7) return de, while 9 falls back to en.
			LangInfo li = _languages.Find(i => i.speech && i.identifiers.Contains(systemLang));
			if (li != null)
				return li.id;

			return fallback;
		}

		public string GetTextDefault(int systemLang, string fallback = "en")
		{
			LangInfo li = _languages.Find(i => i.identifiers.Contains(systemLang));
			if (li != null)
				return li.id;

			return fallback;
		}

		public string[] GetAllSpeech()
		{
			List <string> result = new List <string>();

			// en always comes first, so a manifest listing en yields it twice.
			result.Add("en");
			foreach (LangInfo li in _languages)
				if (li.speech)
					result.Add(li.id);

			return result.ToArray();
		}

		public string[] GetAllText()
		{
			List <string> result = new List <string>();

			result.Add("en");
			foreach (LangInfo li in _languages)
				result.Add(li.id);
			// off is always the last text option.
			result.Add("off");

			return result.ToArray();
		}

		class LangInfo
		{
			public string id;
			public bool speech = false;
			public List <int> identifiers = new List <int>();
		}
	}
}
