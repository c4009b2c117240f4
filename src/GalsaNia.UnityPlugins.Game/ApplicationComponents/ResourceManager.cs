/*
 * Central lookup for game assets, localized text, fonts and speech clips, layered over an optional
 * per-episode AssetBundle, a per-chapter speech bundle and a per-language font bundle. Init builds
 * the text data and applies the configured languages; SetChapter or SetChapterAsync then swap
 * bundles as episode and chapter change, and config changes rerun SetLanguage. Asset lookups try
 * the episode bundle before Resources. OnUpdate drives pending asynchronous loads, unloads queued
 * assets within a per-frame time budget and, if enabled, forces periodic garbage collection; a
 * scene change flushes the unload queue at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;


using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.Game.Core.Assets;
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(Config))]
    public class ResourceManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Current episode and chapter; speech bundle paths and inventory icon paths are built from
        /// them.
        /// </summary>
        protected string _episode;
        protected string _chapter;

        private string _textLang;
        protected string _speechLang;

        /// <summary>
        /// Language of the speech bundle actually loaded, which can lag behind _speechLang; empty
        /// after an unload.
        /// </summary>
        protected string _loadedSpeechLang;

        protected TextData _textData;

        protected IAnimationResourceProvider _animationResourceProvider;

        /// <summary>
        /// While set, GetSpeech answers immediately with no clip instead of reading a bundle being
        /// replaced.
        /// </summary>
        protected bool _loadingSpeechData = false;

        /// <summary>
        /// Language whose font bundle was last checked; EnsureFontData does no file work while it
        /// is unchanged.
        /// </summary>
        private string _fontLang = null;

        private AssetBundle _fontResources = null;
        private FontOverride _fontOverride = null;

        protected AssetBundle _episodeResources = null;
        protected AssetBundle _speechResources = null;

        /// <summary>
        /// Maps a speech fileId to alternative resource names from the bundle's overrides XML;
        /// GetSpeech picks one at random.
        /// </summary>
        protected Dictionary<string, string[]> _speechAlternatives = new Dictionary<string, string[]>();

        /// <summary>
        /// Assets waiting for Resources.UnloadAsset, drained within a time budget per frame in
        /// OnUpdate or all at once on scene change.
        /// </summary>
        private Queue<UnityEngine.Object> _unloads;
        /// <summary>
        /// Pending asynchronous loads; each is polled every frame and dropped once its Update
        /// returns true.
        /// </summary>
        private HashSet<LoadRequest> _requests;

        private AsyncOperation _cleanupOp = null;
        private int _cleanupFrameCnt = 0;

        private int _gcFrameCnt = 0;

        public ResourceManager(AbstractGameApplication application)
            : base(application) {
                }

                /// <summary>
                /// _textData must exist and its language table be filled before SetLanguage,
                /// because a text-language change calls into it; the collections must exist before
                /// the first OnUpdate.
                /// </summary>
                public override void Init()
        {
            _textData = new TextData(this);
            _unloads = new Queue<UnityEngine.Object>();
            _requests = new HashSet<LoadRequest>();

            _textData.InitLangsTable(Application.Config.Values.TextLangs);

            SetLanguage(Application.Config.Data.SpeachLang, Application.Config.Data.TextLang);
            base.Init();
        }
        /// <summary>
        /// With a controller active, speech lookups prefer resources suffixed "_xbox" when the
        /// bundle has them.
        /// </summary>
        public virtual bool HasResourceOverride() {
            return Application.InputManager.IsController();
        }

        public virtual string GetResourceOverride() {
            if (Application.InputManager.IsController()) return "xbox";
            return "";
        }

        public bool HasAnimationResourceProvider
        {
            get
            {
                return _animationResourceProvider != null;
            }
        }

        public void SetAnimationResourceProvider(IAnimationResourceProvider provider)
        {
            _animationResourceProvider = provider;
        }

        public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
            SetLanguage(newConfig.SpeachLang, newConfig.TextLang);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Each request's Update is called once per frame, and requests returning true are
            // removed in the same pass.
            _requests.RemoveWhere(req => req.Update());

            if (_cleanupOp != null)
            {
                _cleanupFrameCnt++;

                if (_cleanupOp.isDone)
                {
                    _cleanupFrameCnt = 0;
                    _cleanupOp = null;
                }
            }

            if (_unloads.Count > 0)
            {
                int stats = 0;
                System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
                // Elapsed time is checked before each unload, so at least one asset is unloaded
                // per frame when FrameLoadDuration is positive, and the rest stay queued for later
                // frames.
                while (stopWatch.ElapsedMilliseconds < Application.FrameLoadDuration && _unloads.Count > 0)
                {
                    Resources.UnloadAsset(_unloads.Dequeue());
                    stats++;
                }
                stopWatch.Stop();
            }

            // The counter advances only on frames outside loading, so loading pauses the countdown
            // without resetting it.
            if (Application.ForceGarbageCollector && Application.ApplicationState != ApplicationState.Loading && !Application.SceneManager.IsLoading)
            {
                _gcFrameCnt++;
                // With the counter starting at 0, GC.Collect runs on the 61st eligible frame, then
                // the count restarts.
                if (_gcFrameCnt > 60)
                {
                    GC.Collect();
                    _gcFrameCnt = 0;
                }
            }
        }

        /// <summary>
        /// All queued unloads run synchronously here, before the base class handles the scene
        /// change.
        /// </summary>
        public override void OnSceneChange(SceneChangeRequest request)
        {
            while (_unloads.Count > 0)
                Resources.UnloadAsset(_unloads.Dequeue());
            base.OnSceneChange(request);
        }

        /// <summary>
        /// The episode bundle is reloaded only when the episode changes, while speech is reloaded
        /// on every call because its path depends on the chapter; _episode and _chapter are set
        /// first since LoadSpeachData reads them.
        /// </summary>
        public virtual IEnumerator SetChapterAsync(string episode, string chapter)
        {
            if (_episode != episode)
                yield return Application.RunAsync(LoadEpisodeDataAsync(episode));

            _episode = episode;
            _chapter = chapter;
            LoadSpeachData();
            if (_animationResourceProvider != null)
                _animationResourceProvider.SetEpisode(episode);
            _textData.SetChapter(episode, chapter);
        }


        /// <summary>
        /// Synchronous counterpart of SetChapterAsync with the same order of steps, loading the
        /// episode bundle in a single call.
        /// </summary>
        public void SetChapter(string episode, string chapter)
        {
            if (_episode != episode) LoadEpisodeData(episode);
            _episode = episode;
            _chapter = chapter;
            LoadSpeachData();
            if (_animationResourceProvider != null)
                _animationResourceProvider.SetEpisode(episode);
            _textData.SetChapter(episode, chapter);
        }



        private void LoadEpisodeData(string episode)
        {
            if (_episodeResources != null)
            {
                // Unload(true) also destroys objects already loaded from the old bundle, so assets
                // taken from the previous episode cannot be used afterwards.
                _episodeResources.Unload(true);
                _episodeResources = null;
            }
            string resourcesFile = PathUtil.GetEpisodeResourcesFile(episode);
            if (File.Exists(resourcesFile))
            {
                // If the file is missing or fails to load, _episodeResources stays null and
                // GetResource serves everything from Resources.
                _episodeResources = AssetBundle.CreateFromFile(resourcesFile);
                if (_episodeResources != null)
                    _episodeResources.name = resourcesFile;
            }
        }

        protected virtual IEnumerator LoadEpisodeDataAsync(string episode)
        {
            if (_episodeResources != null)
            {
                _episodeResources.Unload(true);
                _episodeResources = null;
            }
            string resourcesFile = PathUtil.GetEpisodeResourcesFile(episode);
            if (File.Exists(resourcesFile))
            {
                yield return Application.RunAsync(AssetBundleLoader.LoadAssetBundleAsync(resourcesFile));
                _episodeResources = AssetBundleLoader.FetchAssetBundle(resourcesFile);
                if (_episodeResources != null)
                    _episodeResources.name = resourcesFile;
            }
        }

        /// <summary>
        /// A text language of Config.OFF_VALUE means text follows speech: speech "en" with text OFF
        /// sets both to "en". Each language reloads only when it differs from the current one, so
        /// the first call from Init loads both.
        /// </summary>
        public void SetLanguage(string speechLang, string textLang)
        {
            if (textLang == Config.OFF_VALUE)
                textLang = speechLang;

            if (_speechLang != speechLang)
                SetSpeechLanguage(speechLang);

            if (_textLang != textLang)
                SetTextLanguage(textLang);
        }

        private void SetTextLanguage(string lang)
        {
            _textLang = lang;
            _textData.SetLanguage(lang);
        }

        private void SetSpeechLanguage(string lang)
        {
            _speechLang = lang;
            LoadSpeachData();
        }

        /// <summary>
        /// Null resources are ignored; others are unloaded later by OnUpdate or on the next scene
        /// change, not immediately.
        /// </summary>
        public void UnloadResource(UnityEngine.Object resource)
        {
            if (resource != null)
                _unloads.Enqueue(resource);
        }

        /// <summary>
        /// Loads font.data from the language's base path into _fontOverride; when the new language
        /// has no such file, the previous bundle is unloaded and the override cleared, so GetFont
        /// falls back to the GUI settings.
        /// </summary>
        private void EnsureFontData(string fontLang)
        {
            if (_fontLang != fontLang)
            {
                _fontLang = fontLang;
                var fontFile = PathUtil.CombinePath(new string[] { PathUtil.GetLangBasePath(fontLang), "font.data" });

                if (File.Exists(fontFile))
                {
                    // The old font bundle is unloaded only once the new file is known to exist.
                    if (_fontResources != null) _fontResources.Unload(true);
                    _fontResources = AssetBundle.CreateFromFile(fontFile);
                    if (_fontResources != null)
                    {
                        _fontResources.name = fontFile;
                        _fontOverride = _fontResources.mainAsset as FontOverride;
                    }
                }
                else
                {
                    if (_fontResources != null)
                    {
                        _fontResources.Unload(true);
                        _fontOverride = null;
                    }
                }
            }
        }

        protected virtual void LoadSpeachData()
        {
            _loadingSpeechData = true;
            if (_speechResources != null)
            {
                _speechResources.Unload(true);
                _speechAlternatives.Clear();
                _loadedSpeechLang = "";
            }

            if (CanLoad())
            {
                string speachFile = PathUtil.GetLangChapterSpeechPath(_episode, _chapter, _speechLang) + ".data";
                if (File.Exists(speachFile))
                {
                    _speechResources = AssetBundle.CreateFromFile(speachFile);
                    _loadedSpeechLang = _speechLang;
                    if (_speechResources != null)
                        _speechResources.name = speachFile;
                    if (_speechResources != null && _speechResources.Contains("overrides"))
                    {
                        var overridesAsset = _speechResources.Load("overrides") as UnityEngine.TextAsset;
                        if (overridesAsset != null)
                        {
                            var overridesDoc = new XmlDocument();
                            // Without a resolver, no external DTDs or entities referenced by the
                            // XML are fetched.
                            overridesDoc.XmlResolver = null;
                            overridesDoc.LoadXml(overridesAsset.text);
                            foreach (XmlElement overrideNode in overridesDoc.SelectNodes("overrides/override"))
                            {
                                var fileId = overrideNode.GetAttribute("fileId");
                                var alternatives = new List<string>();
                                foreach (XmlElement alternativeNode in overrideNode.SelectNodes("file"))
                                    alternatives.Add(alternativeNode.InnerText);
                                _speechAlternatives.Add(fileId, alternatives.ToArray());
                            }
                        }
                    }
                }
            }
            _loadingSpeechData = false;
        }

        public GuiFont GetFont(string name, GlobalGuiSettings settings)
        {
            // Same rule as SetLanguage: fonts follow the text language unless it is OFF, then the
            // speech language.
            var fontLang = Application.Config.Data.TextLang != Config.OFF_VALUE ? Application.Config.Data.TextLang : Application.Config.Data.SpeachLang;
            EnsureFontData(fontLang);
            if (_fontOverride != null)
            {
                var font = _fontOverride.GetFont(name);
                if (font != null)
                    return font;
            }
            return settings.GetFont(name);
        }

        public string GetLocalizedString(string key)
        {
            if (_textData != null)
                return _textData.LocalizeString(key);
            // Before Init creates _textData, keys come back marked with a prefix rather than
            // failing.
            return "[LOC] " + key;
        }

        public string[] GetLocalizedStrings(params string[] starts)
        {
            return _textData.LocalizeStrings(starts);
        }

        public string GetLocalizedChapterName(string chapter)
        {
            // Chapter "c1" is looked up under the key "menu_savegame_c1".
            return GetLocalizedString(string.Format("menu_savegame_{0}", chapter));
        }

        public string GetLocalizedString(GalsaNia.Game.Core.Assets.TextAsset text)
        {
            return _textData.LocalizeAsset(text);
        }

        /// <summary>
        /// Tries the most specific icon first: chapter "c2", item "key" in visual state "open"
        /// looks up "inventory/c2/key#open", then "inventory/c2/key", then "inventory/default". A
        /// null asset goes straight to the default, which can itself be null.
        /// </summary>
        public Texture2D GetInventoryIcon(ItemAsset asset)
        {
            Texture2D icon = null;
            if (asset != null)
            {
                string vs = asset.GetVisualState();
                icon = GetResource<Texture2D>(string.Format("inventory/{0}/{1}#{2}", _chapter, asset.Id, vs));
                if (icon == null)
                    icon = GetResource<Texture2D>(string.Format("inventory/{0}/{1}", _chapter, asset.Id));
            }
            if (icon == null)
                icon = GetResource<Texture2D>(string.Format("inventory/default"));
            return icon;
        }

        public Texture2D GetGuiTexture(string id)
        {
            return GetResource<Texture2D>(string.Format("Textures/Gui/{0}", id));
        }

        internal AudioClip GetMusic(string id)
        {
            return GetResource<AudioClip>(string.Format("Music/{0}", id)); 
        }

        /// <summary>
        /// The episode bundle shadows Resources: a name present in both returns the bundle's
        /// object.
        /// </summary>
        public UnityEngine.Object GetResource(string name, Type type)
        {
            UnityEngine.Object res = null;
            if (res == null && _episodeResources != null) res = _episodeResources.Load(name, type);
            if (res == null) res = Resources.Load(name, type);
            return res;
        }

        public T GetResource<T>(string name) where T : UnityEngine.Object
        {
            return GetResource(name, typeof(T)) as T;
        }

        /// <summary>
        /// Returns true only when an asynchronous load was queued; otherwise onComplete runs
        /// synchronously with a null clip. The callback on those paths gets leafId, not the
        /// resolved resource name, and SpeechLoadRequest is built with leafId too.
        /// </summary>
        public bool GetSpeech(string leafId, System.Action<string, AudioClip> onComplete)
        {
            if (_speechResources == null || _loadingSpeechData)
            {
                onComplete(leafId, null);
                return false;
            }
            string resId = leafId;
            if (_speechAlternatives.ContainsKey(leafId))
                resId = _speechAlternatives[leafId][UnityEngine.Random.Range(0, _speechAlternatives[leafId].Length)];
            // Example: resId "l1" under a controller becomes "l1_xbox" only if the bundle contains
            // that name; otherwise the plain clip is used.
            if (HasResourceOverride() && _speechResources.Contains(resId + "_" + GetResourceOverride())) resId = resId + "_" + GetResourceOverride();
            var loadReq = _speechResources.LoadAsync(resId, typeof(AudioClip));
            if (loadReq != null)
            {
                loadReq.priority = 100;
                _requests.Add(new SpeechLoadRequest(leafId, loadReq, onComplete));
                return true;
            }

            onComplete(leafId, null);
            return false;
        }

        internal GameObject GetPrefab(string id)
        {
            return GetResource<GameObject>(string.Format("prefabs/{0}", id));
        }

        internal ImageAtlas GetImageAtlas(string id)
        {
            // An atlas needs both the texture and its companion ".txa" definition under
            // Textures/Gui; either one missing gives null.
            Texture2D texture = GetGuiTexture(id);
            UnityEngine.TextAsset atlasDef = GetResource<UnityEngine.TextAsset>(string.Format("Textures/Gui/{0}.txa", id));
            if (texture != null && atlasDef != null)
                return new ImageAtlas(texture, atlasDef.bytes);
            return null;
        }

        internal virtual Texture GetInputIcon(string id)
        {
            return GetGuiTexture(string.Format("Input/{0}", id));
        }

        internal virtual ImageAtlas GetInputAtlas()
        {
            return GetImageAtlas("Input/input_default");
        }

        internal Texture GetInputIcon(InputAction inputAction)
        {
            // The enum member's name is lowercased to form the icon id under Textures/Gui/Input/.
            return GetInputIcon(Enum.GetName(typeof(InputAction), inputAction).ToLower());
        }

        internal void ClearAnimations()
        {
            if (_animationResourceProvider != null)
                _animationResourceProvider.UnloadAll();
        }

        internal AnimationClip LoadAnimation(string animationName, AutoAnimationResourceInfo info)
        {
            // Without a provider or when CanLoad is false, nothing loads and null is returned.
            if (_animationResourceProvider != null && CanLoad()){
                return _animationResourceProvider.LoadAnimation(animationName, info);
			}
				return null;
        }

        public bool LoadAnimationAsync(string animationName, AutoAnimationResourceInfo info, System.Action<AnimationClip> onLoaded)
        {
			if (_animationResourceProvider != null && CanLoad()) {
				bool v = _animationResourceProvider.LoadAnimationAsync (animationName, info, onLoaded);
				return v;
			}
            return false;
        }

        public IEnumerator LoadAnimationBundleAsync(AutoAnimationResourceInfo info)
        {
            if (_animationResourceProvider != null && CanLoad()) {
                yield return Application.RunAsync(_animationResourceProvider.LoadAnimationBundleAsync(info));
            }
        }

        /// <summary>
        /// Base gate that allows every load; LoadSpeachData and the animation methods check it
        /// before reading bundles, and subclasses can override it.
        /// </summary>
        public virtual bool CanLoad() {
            return true;
        }
    }
}
