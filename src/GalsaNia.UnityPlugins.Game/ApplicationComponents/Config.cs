using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Text;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.SceneChange;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {

	[RequireApplicationComponent(typeof(ChapterLoader))]
	public class Config : AbstractApplicationComponent {

		private const int MIN_RESOLUTION_WIDTH = 1024;
		private const int MIN_RESOLUTION_HEIGHT = 720;

		public static string OFF_VALUE = "off";

		public enum InputType {
			Classic,
			Controller,
			Touch
		}


		#region CONSTRUCTOR
		public Config(AbstractGameApplication application) : base(application) {
		}
		#endregion

		#region STATIC METHODS
		public static IEnumerable<string> AspectRatios {
			get {
				foreach (var ratio in new string[] {
                    AspectRatio.asp_16_10,
					AspectRatio.asp_16_9,
					AspectRatio.asp_4_3,
					AspectRatio.asp_5_4
				}) {
					yield return ratio;
				}
			}
		}
		#endregion

		protected Config.ConfigData _oldData;

		public ConfigValues Values { get; protected set;}

		public ConfigData Data { get; protected set;}
		protected SortedDictionary<float, string> _ratios = new SortedDictionary<float, string>();
		public EventUtil<ConfigChangedEventHandler> ConfigChanged = new EventUtil<ConfigChangedEventHandler>();

		public override void Init() {
			Values = LoadValues();
			Data = LoadConfig();
			ValidateData();

			UpdateRatios();

			base.Init();
		}

		public override void OnSceneChanged(SceneChangeRequest request) {
			this.SetComponentBehaviours(this);
		}

		public override void OnScreenResolutionChanged(Resolution oldResotion, Resolution newResolution) {
			base.OnScreenResolutionChanged(oldResotion, newResolution);
			UpdateRatios();
		}

		protected void ValidateData() {
			var wasInvalid = false;

			if(!Values.InputTypes.Contains(Data.Input)) {
				Data.Input = Values.InputTypes[0];
				wasInvalid = true;
			}

			if(!Values.QualityLevels.Contains(Data.Quality)) {
				Data.Quality = Values.QualityLevels[0];
				wasInvalid = true;
			}

			if(!Values.SpeechLangs.Contains(Data.SpeachLang)) {
				Data.SpeachLang = "en";
				wasInvalid = true;
			}

			if(!Values.TextLangs.Contains(Data.TextLang)) {
				Data.TextLang = "en";
				wasInvalid = true;
			}

			if(Values.Resolutions.Length >= 1 && !Values.Resolutions.Contains(Data.Resolution, new ResolutionComparer())) {
				Data.Resolution = Values.Resolutions[Values.Resolutions.Length - 1];
				Debug.Log("set resolution to " + Data.Resolution.width + "x" + Data.Resolution.height + "x" + Data.Resolution.refreshRate);
				Application.SetResolution(Data.Resolution);
				wasInvalid = true;
			}

			if(wasInvalid) ApplyChanges(false);
		}

		private class ResolutionComparer : EqualityComparer<Resolution> {
			public override bool Equals(Resolution r1, Resolution r2) {
				return r1.width == r2.width && r1.height == r2.height && r1.refreshRate == r2.refreshRate;
			}
			
			public override int GetHashCode(Resolution r) {
				return r.GetHashCode();
			}
		}

		public virtual void ApplyChanges(bool raise = true) {
			SaveConfig();
			if(raise) RaiseConfigChanged(_oldData, Data);
			_oldData = Data.Clone();
		}

		public virtual void RevertChanges() {
			Data = this._oldData.Clone();
		}

		public virtual string GetCurrentAspectRatio() {
			return _ratios.First().Value;
		}

		protected void UpdateRatios() {
			_ratios.Clear();
            float ratioCurr = (float)Math.Round((double)Screen.width / (double)Screen.height, 2);
			_ratios.Add(Mathf.Abs(ratioCurr - 1.6f), AspectRatio.asp_16_10);
			_ratios.Add(Mathf.Abs(ratioCurr - 1.78f), AspectRatio.asp_16_9);
			_ratios.Add(Mathf.Abs(ratioCurr - 1.33f), AspectRatio.asp_4_3);
			_ratios.Add(Mathf.Abs(ratioCurr - 1.25f), AspectRatio.asp_5_4);
		}


		public static class AspectRatio
		{
			public const string asp_16_10 = "16_10";
			public const string asp_16_9 = "16_9";
			public const string asp_4_3 = "4_3";
			public const string asp_5_4 = "5_4";
		}

		protected static float GetRatio(string aspectRatio)
		{
			switch (aspectRatio)
			{
				default:
					return (float)Screen.width / Screen.height;
				case AspectRatio.asp_16_10:
					return 16f / 10;
				case AspectRatio.asp_16_9:
					return 16f / 9;
				case AspectRatio.asp_4_3:
					return 4f / 3;
				case AspectRatio.asp_5_4:
					return 5f / 4;
			}
		}

		public static float GetBorderHeight(string aspect)
		{
			if (Screen.height > Mathf.Ceil(Screen.width / GetRatio(aspect)))
			{
				return (1f - (float)Screen.width / GetRatio(aspect) / Screen.height) / 2f;
			}
			else
			{
				return 0f;
			}
		}

		public static float GetBorderWidth(string aspect)
		{
			if (Screen.width > Mathf.Ceil(Screen.height * GetRatio(aspect)))
			{
				return (1f - (float)Screen.height * GetRatio(aspect) / Screen.width) / 2f;
			}
			else
			{
				return 0f;
			}
		}

		public System.Globalization.CultureInfo GetCultureInfo()
		{
			var lang = this.Data.TextLang != OFF_VALUE ? this.Data.TextLang : this.Data.SpeachLang;
			switch(lang) {
			case "de":
				return new System.Globalization.CultureInfo("de-DE");
			}
			return new System.Globalization.CultureInfo("en-US");
		}


		#region SELECTABLE DATA GETTER

		protected virtual string[] GetAvailableSpeechLangs() {
			var langs = GetAvailableCommonLangs();
			var episodes = Application.ChapterLoader.Episodes;
			if(episodes.Length > 0) langs.RemoveAll(lang => !Array.Exists(episodes, ep => ep.HasSpeechLang(lang)));

			return langs.ToArray();
		}

		protected virtual string[] GetAvailableTextLangs() {
			var langs = GetAvailableCommonLangs();
			var episodes = Application.ChapterLoader.Episodes;
			if(episodes.Length > 0) langs.RemoveAll(lang => !Array.Exists(episodes, episode => episode.HasTextLang(lang)));

			langs.Add(OFF_VALUE); // since episodes may not contain localized texts...

			return langs.ToArray();
		}

		protected virtual List<string> GetAvailableCommonLangs() {
			var langs = new List<String>();
			var dirLang = new DirectoryInfo(PathUtil.GetLangBasePath());
			if(dirLang.Exists) {
				foreach(var dir in dirLang.GetDirectories()) {
					langs.Add(dir.Name);
				}
			}
			return langs;
		}

		public bool IsEpisodeAvailable(string name) {
			if(UnityEngine.Application.isEditor) return true;
			return Directory.Exists(PathUtil.GetEpisodePath(name));
		}

		public bool IsUnlocked(string id) {
			return Data.Unlocks.Contains(id);
		}

		public virtual void UnlockEpisode(string episodeId) {
			if(!Data.Unlocks.Contains(episodeId)) {
				Data.Unlocks.Add(episodeId);
				_oldData = Data.Clone();
				SaveConfig();
			}
		}

		public class ConfigValues {
			
			public readonly Resolution[] Resolutions = null;
			public readonly QualityManager.QualityLevel[] QualityLevels = null;
			public readonly string[] SpeechLangs = null;
			public readonly string[] TextLangs = null;
			public readonly InputType[] InputTypes = null;
			
			public ConfigValues(string[] speachLangs, string[] textLangs, Resolution[] resolutions, QualityManager.QualityLevel[] qualityLevels, InputType[] inputTypes) {
				this.Resolutions = resolutions;
				this.QualityLevels = qualityLevels;
				this.SpeechLangs = speachLangs;
				this.TextLangs = textLangs;
				this.InputTypes = inputTypes;
			}
		}

		
		protected virtual Resolution[] GetResolutions() {
			var resolutions = Screen.resolutions;
			return resolutions.Where(resolution => resolution.width >= MIN_RESOLUTION_WIDTH && resolution.height >= MIN_RESOLUTION_HEIGHT).ToArray();
		}

		protected virtual QualityManager.QualityLevel[] GetQualitylevels() {
			return Application.QualityManager.QualityLevels;
		}
		
		private InputType[] GetInputTypes() {
			var list = new List<InputType>();
			list.Add(InputType.Classic);

			if(Input.GetJoystickNames().Length > 0) list.Add(InputType.Controller);

			return list.ToArray();
		}
		#endregion



		#region CONFIG SETTERS/GETTERS

		public virtual bool SupportsFullScreenChange {
			get {
				#if (UI_MOBILE)
				return false;
				#else
				return true;
				#endif
			}
		}


		protected virtual ConfigValues LoadValues() {
			return new ConfigValues(GetAvailableSpeechLangs(), GetAvailableTextLangs(), GetResolutions(), GetQualitylevels(), GetInputTypes());
		}

		protected virtual ConfigData LoadConfig() {
			ConfigData result = null;
			if(TryDeserializeConfig(Path.Combine(PathUtil.GetUserPath(), "config.xml"), ref result)) {
				result.Fullscreen = Screen.fullScreen;
				result.Resolution = FindCurrentResolution();
				result.Quality = Application.QualityManager.GetCurrentQualityLevel();

				_oldData = result.Clone();
				return result;
			}

			_oldData = GetDefaultValues();
			return GetDefaultValues();
		}


		protected virtual void SaveConfig() {
			var userPath = PathUtil.GetUserPath();
			if(!Directory.Exists(userPath)) Directory.CreateDirectory(userPath);
			userPath = Path.Combine(userPath, "config.xml");
			Data.ToXml().Save(userPath);
		}

		private bool TryDeserializeConfig(string path, ref ConfigData result) {
			var found = false;
			XmlReader xmlReader = null;
			StreamReader streamReader = null;
			try {
				if(File.Exists(path)) {
					streamReader = new StreamReader(path, Encoding.UTF8);

					var doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(path);
					result = new ConfigData();
					result.FromXml(doc);

					found = true;
				}
			} catch(Exception exception) {
				Debug.Log("error loading config.");
				Debug.LogException(exception);
			} finally {
				if(streamReader != null) streamReader.Close();
				if(xmlReader != null) xmlReader.Close();
			}
			return found;
		}

		protected virtual ConfigData GetDefaultValues() {
			return new ConfigData{
				Resolution = FindCurrentResolution(),
				Fullscreen = Screen.fullScreen,
				MusicVolume = 0.8f,
				EffectVolume = 0.8f,
				SpeachVolume = 0.8f,
				SpeachLang = GetSystemLang(),
				TextLang = GetSystemLang(),
				Quality = QualityManager.QualityLevel.High,
				Input = InputType.Classic
			};
		}

		protected Resolution FindCurrentResolution() {
			var currRes = Screen.currentResolution;
			return new Resolution {
				width = Screen.width,
				height = Screen.height,
				refreshRate = currRes.refreshRate
			};
		}

		protected virtual string GetSystemLang() {
			switch (UnityEngine.Application.systemLanguage) {
				case SystemLanguage.French:
					return "fr";
				case SystemLanguage.Italian:
					return "it";
				case SystemLanguage.German:
					return "de";
				case SystemLanguage.Spanish:
					return "es";
				case SystemLanguage.Russian:
					return "ru";
				case SystemLanguage.Polish:
					return "pl";
				default:
					return "en";
			}
		}

		protected void RaiseConfigChanged(ConfigData oldConfig, ConfigData newConfig) {
			ConfigChanged.Invoke(oldConfig, newConfig);
		}
		#endregion



		public class ConfigData {

			public ConfigData() {
				Unlocks = new HashSet<string>();
				Persistence = new HashSet<string>();
			}
			
			public void FromXml(XmlDocument doc) {
				var xml = new XmlHelper(doc.SelectSingleNode("config") as XmlElement);
				var screen = xml.GetChildNode("screen");

				MusicVolume = xml.GetChildNode("volume/music").GetFloatValue();
				EffectVolume = xml.GetChildNode("volume/effect").GetFloatValue();
				SpeachVolume = xml.GetChildNode("volume/speech").GetFloatValue();

				SpeachLang = xml.GetChildNode("lang/speech").GetValue();
				TextLang = xml.GetChildNode("lang/text").GetValue();
				
				var guiScale = xml.GetChildNode("gui/guiScale");
				if(guiScale != null) GUIScale = guiScale.GetFloatValue();
				var textScale = xml.GetChildNode("gui/textScale");
				if(textScale != null) TextScale = textScale.GetFloatValue();

				Input = xml.GetChildNode("input").GetValue<InputType>();
				
				Unlocks.Clear();
				foreach(var unlockNode in xml.GetChildNodes("unlocks/unlock")) {
					var node = unlockNode as XmlHelper;
					Unlocks.Add(node.GetValue());
				}

				Persistence.Clear();
				foreach(var flagNode in xml.GetChildNodes("persistence/flag")) {
					var node = flagNode as XmlHelper;
					Persistence.Add(node.GetValue());
				}
			}


			public XmlDocument ToXml() {

				var doc = new XmlDocument();
				var root = doc.CreateElement("config");
				doc.AppendChild(root);
				var xml = new XmlHelper(root);

				var volume = xml.GetOrCreateChildNode("volume");
				volume.GetOrCreateChildNode("music").SetValue(MusicVolume);
				volume.GetOrCreateChildNode("effect").SetValue(EffectVolume);
				volume.GetOrCreateChildNode("speech").SetValue(SpeachVolume);

				var lang = xml.GetOrCreateChildNode("lang");
				lang.GetOrCreateChildNode("speech").SetValue(SpeachLang);
				lang.GetOrCreateChildNode("text").SetValue(TextLang);

				var gui = xml.GetOrCreateChildNode("gui");
				gui.GetOrCreateChildNode("guiScale").SetValue(this.GUIScale);
				gui.GetOrCreateChildNode("textScale").SetValue(this.TextScale);

				xml.GetOrCreateChildNode("input").SetValue(Input);

				var unlocks = xml.GetOrCreateChildNode("unlocks");
				foreach(var item in Unlocks) {
					unlocks.CreateChildNode("unlock").SetValue(item);
				}

				var persistence = xml.GetOrCreateChildNode("persistence");
				foreach(var item in Persistence) {
					persistence.CreateChildNode("flag").SetValue(item);
				}

				return doc;
			}

			public ConfigData Clone() {
				var result = new ConfigData {
					Resolution = this.Resolution,
					Quality = this.Quality,
					Fullscreen = this.Fullscreen,
					MusicVolume = this.MusicVolume,
					EffectVolume = this.EffectVolume,
					SpeachVolume = this.SpeachVolume,
					TextScale = this.TextScale,
					GUIScale = this.GUIScale,
					SpeachLang = this.SpeachLang,
					TextLang = this.TextLang,
					Input = this.Input,
					Unlocks = new HashSet<string>(this.Unlocks),
					Persistence = new HashSet<string>(this.Persistence)
				};

				return result;
			}

			public Resolution Resolution { get;set;}
			
			public QualityManager.QualityLevel Quality { get;set;}					
			
			public bool Fullscreen { get; set; }
			
			public float GUIScale { get; set; }
			public float MusicVolume { get; set; }
			public float EffectVolume { get; set; }
			public float SpeachVolume { get; set; }
			public float TextScale { get; set; }

			public string SpeachLang { get; set; }
			public string TextLang { get; set; }

			public InputType Input { get; set; }

			public HashSet<string> Unlocks { get; set; }
			public HashSet<string> Persistence { get; set; }
		}

		public delegate void ConfigChangedEventHandler(Config.ConfigData oldConfig, Config.ConfigData newConfig);
	}
}
