/*
 * Holds Android-specific game settings: Init loads the language manifest, caps the frame rate and
 * then runs the base Config setup. The available options come from qualities.xml in the user
 * folder when it loads, and otherwise from built-in lists. Speech languages are always probed on
 * disk. Defaults are derived from the system language, a table of device models and the screen's
 * aspect ratio. Touch is the only input offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
	[RequireApplicationComponent(typeof(AndroidResourcePreparer))]
	public class AndroidConfig : Config
	{
		/// <summary>
		/// Language manifest reader, built in Init; every language lookup below goes through it, so
		/// it stays null until Init has run.
		/// </summary>
		LangUtil _lang;

		/// <summary>
		/// Default quality per device, keyed by the exact SystemInfo.deviceModel string;
		/// GetDefaultValues falls back to the first offered level for devices not listed.
		/// </summary>
		readonly Dictionary<string, QualityManager.QualityLevel> defaultQuality = new Dictionary<string, QualityManager.QualityLevel>
		{
			{ "samsung SM-G900F", QualityManager.QualityLevel.Medium },
			{ "LGE LG-H955", QualityManager.QualityLevel.High },
			{ "motorola XT1092", QualityManager.QualityLevel.Medium },
			{ "HTC HTC One M9", QualityManager.QualityLevel.Medium },
			{ "Sony D6503", QualityManager.QualityLevel.Medium },
			{ "Sony D6653", QualityManager.QualityLevel.Medium },
		};

		public AndroidConfig(AbstractGameApplication application)
			: base(application)
		{
		}

		public override void Init()
		{
			// Set ahead of base.Init, since LoadValues, GetInstalledSpeechLangs and
			// GetDefaultValues all dereference _lang.
			_lang = new LangUtil(PathUtil.CombinePath(PathUtil.GetLangBasePath(), "manifest.xml"));

			UnityEngine.Application.targetFrameRate = 30;
			base.Init();
		}

		protected override QualityManager.QualityLevel[] GetQualitylevels()
		{
			// Order matters: the fallback offers levels in this order, levels read from XML keep
			// this order whatever order the file uses, and the first entry is the default for
			// unlisted devices.
			return new[] {
				QualityManager.QualityLevel.Low,
				QualityManager.QualityLevel.Medium,
	            QualityManager.QualityLevel.High
			};
		}

		string[] GetInstalledSpeechLangs()
		{
			List<string> installed = new List<string>();

			foreach (var speechLang in _lang.GetAllSpeech())
			{
				// A speech language counts as installed only if its speech folder exists in
				// episode_01's packed language data.
				var speechPath = PathUtil.CombinePath(PathUtil.GetEpisodePackedLangPath("episode_01"), speechLang, "speech");
				if (Application.FileSystem.DirectoryExists(speechPath))
					installed.Add(speechLang);
			}
			// "off" goes last, so the list is never empty even with no speech pack present.
			installed.Add("off");
			return installed.ToArray();
		}

		protected override ConfigValues LoadValues()
		{
			Debug.Log(string.Format("loading quality values from path {0}", Path.Combine(PathUtil.GetUserPath(), "qualities.xml")));
			ConfigValues values;
			// A missing or unreadable qualities.xml falls back to all three levels, the
			// resolutions from GetResolutions and touch input.
			bool success = TryDeserializeConfigValues(Path.Combine(PathUtil.GetUserPath(), "qualities.xml"), out values);
            if (!success)
            {
                values = new ConfigValues(
                    GetInstalledSpeechLangs(),
                    _lang.GetAllText(),
                    GetResolutions(),
                    GetQualitylevels(),
                    new[] { InputType.Touch }
                    );
            }
            return values;
		}

		public override bool SupportsFullScreenChange { get { return false; } }

		public override string GetCurrentAspectRatio()
		{
			foreach (var ratio in _ratios)
			{
				// Returns the first entry in _ratios whose ratio is at least width/height; at
				// 1280x800 the screen ratio is 1.6, so a 1.5 entry is skipped. A screen wider than
				// every entry gets the first entry.
				if (Screen.width * 1f / Screen.height <= GetRatio(ratio.Value))
				{
					return ratio.Value;
				}
			}
			return _ratios.First().Value;
		}

		/// <summary>
		/// Called when no save game data may be found. Use this one to create default settings...
		/// But don't apply/save them, use SetValues instead ;)
		/// </summary>
		/// <returns>The default values.</returns>
		protected override ConfigData GetDefaultValues()
		{
			var defaultValues = new ConfigData();
			Resolution ddr = FindCurrentResolution();

			defaultValues.Resolution = ddr;
			defaultValues.MusicVolume = 1f;
			defaultValues.EffectVolume = 1;
			defaultValues.SpeachVolume = 1f;
			var sysLang = UnityEngine.Application.systemLanguage;
			defaultValues.SpeachLang = _lang.GetSpeechDefault((int)sysLang, "en");
			// The manifest default is kept only if it is among the offered speech languages;
			// otherwise the first offered one is used.
			if (!Values.SpeechLangs.Contains(defaultValues.SpeachLang) && Values.SpeechLangs.Length > 0) defaultValues.SpeachLang = Values.SpeechLangs[0];
			defaultValues.TextLang = _lang.GetTextDefault((int)sysLang, "en");
			if (defaultQuality.ContainsKey(SystemInfo.deviceModel))
			{
				defaultValues.Quality = defaultQuality[SystemInfo.deviceModel];
				Debug.Log("Default quality set for " + SystemInfo.deviceModel + ". Using quality " + defaultValues.Quality);
			}
			else
			{
				defaultValues.Quality = Values.QualityLevels.First();
				Debug.Log("No default quality set for " + SystemInfo.deviceModel + ". Using quality " + defaultValues.Quality);
			}
			defaultValues.Input = InputType.Touch;
			// Aspect 1.5 or narrower gets smaller text and GUI: 960x640 gives 1.5, so TextScale
			// 0.6 and GUIScale 0.5; 1920x1080 gives about 1.78, so both stay 1.
			if (defaultValues.Resolution.width*1f/defaultValues.Resolution.height <= 1.5f)
			{
				defaultValues.TextScale = 0.6f;
				defaultValues.GUIScale = 1f/2.0f;
			}
			else
			{
				defaultValues.TextScale = 1f;
				defaultValues.GUIScale = 1f;
			}
			return defaultValues;
		}
		
		bool TryDeserializeConfigValues(string path, out ConfigValues result)
		{
            bool success = false;
            result = null;
			XmlReader xml = null;
            StreamReader stream = null;

            try
            {
                if (File.Exists(path))
                {
					stream = new StreamReader(path, Encoding.UTF8);
					XmlDocument xmldoc = new XmlDocument();
					// With no resolver the document does not fetch external DTDs or entities while
					// loading.
					xmldoc.XmlResolver = null;
					xmldoc.Load(path);
					XmlHelper qualitiesNode = new XmlHelper(xmldoc.SelectSingleNode("ConfigValues/Qualities") as XmlElement);
					List<QualityManager.QualityLevel> Qualities = new List<QualityManager.QualityLevel>();
					if (qualitiesNode != null)
					{
                        // A level is offered only if Qualities has a child named after it (Low,
                        // Medium or High) whose value reads true;
                        // <Medium>true</Medium><High>false</High> yields only Medium.
                        foreach (var quality in GetQualitylevels())
                        {
							var node = qualitiesNode.GetChildNode(quality.ToString());
							bool supported = node != null && node.GetValue<bool>();
							if (supported)
							{
								Debug.Log("add quality " + quality);
                                Qualities.Add(quality);
							}
                        }
					}
					Resolution cur = Screen.currentResolution;
					List<Resolution> Resolutions = new List<Resolution>();
					var resolutions = xmldoc.SelectSingleNode("ConfigValues/Resolutions");
					if (resolutions != null)
					{
						XmlHelper resolutionNodes = new XmlHelper(resolutions as XmlElement);
						foreach (XmlHelper resolutionNode in resolutionNodes.GetAllChildNodes())
						{
							int width = resolutionNode.GetChildNode("width").GetValue<int>();
							int height = resolutionNode.GetChildNode("height").GetValue<int>();
							// The file holds only width and height, so each entry takes the
							// current screen's refresh rate.
							Resolutions.Add(new Resolution { width = width, height = height, refreshRate = cur.refreshRate });
							Debug.Log("added resolution " + width + "x" + height + ", " + cur.refreshRate);
						}
					}
					result = new ConfigValues(
						GetInstalledSpeechLangs(),
						_lang.GetAllText(),
						Resolutions.ToArray(),
                        Qualities.ToArray(),
						new[] {
		                    InputType.Touch
		                }
					);
                    // A missing file returns false with result null; so does a parse exception,
                    // since result is only assigned here.
                    success = true;
				}
            }
            catch (Exception e)
            {
                Debug.Log("error loading qualitites.");
                Debug.LogException(e);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
                if (xml != null)
                    xml.Close();
            }
            return success;
		}
	}
}
