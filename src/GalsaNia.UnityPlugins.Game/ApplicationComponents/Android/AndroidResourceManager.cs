/*
 * Android variant of the resource manager that checks files through the application file system
 * and loads the speech bundle asynchronously. SetChapterAsync reloads the episode bundle only on
 * an episode change, then waits for LoadSpeachDataAsync before updating the animation provider and
 * text data; LoadSpeachData starts that same coroutine without waiting. _loadingSpeechData stays
 * set for the whole load, which makes the inherited GetSpeech report no clip and makes overlapping
 * LoadSpeachData calls return early; the coroutine then reloads itself when the requested language
 * changed meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;


using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.Android
{
    [RequireApplicationComponent(typeof(AndroidResourcePreparer))]
    public class AndroidResourceManager : ResourceManager
    {
		/*
		*
		*
		* This is the android version of the Resourcemanager!
		*
		* 
		*/

        public AndroidResourceManager(AbstractGameApplication application) : base(application) {

		}

        /// <summary>
        /// Speech clips with a "_touch" suffix are preferred whenever the bundle has one, whatever
        /// the input device.
        /// </summary>
        public override bool HasResourceOverride() {
            return true;
        }

        public override string GetResourceOverride() {
            return "touch";
        }

        public override IEnumerator SetChapterAsync(string episode, string chapter)
        {
            if (_episode != episode)
                yield return Application.RunAsync(LoadEpisodeDataAsync(episode));

            _episode = episode;
            _chapter = chapter;
            // Unlike the base version, the chapter switch waits here until the speech bundle and
            // its overrides are loaded.
            yield return Application.RunAsync(LoadSpeachDataAsync());
            if (_animationResourceProvider != null)
                _animationResourceProvider.SetEpisode(episode);
            _textData.SetChapter(episode, chapter);
        }

        protected override void LoadSpeachData()
        {
            // A load already running picks up a new language through its own mismatch check at the
            // end, so no second coroutine is started.
            if (_loadingSpeechData)
                return;
            Application.RunAsync(LoadSpeachDataAsync());
        }

        protected IEnumerator LoadSpeachDataAsync()
        {
            Debug.Log("LoadSpeachDataAsync()");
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
                if (Application.FileSystem.FileExists(speachFile))
                {
                    _loadedSpeechLang = _speechLang;
                    // The cache version is the executing assembly's build number, so a bundle
                    // cached under one build number is not reused under another.
                    WWW www = WWW.LoadFromCacheOrDownload(speachFile, Assembly.GetExecutingAssembly().GetName().Version.Build);
                    yield return www;
                    _speechResources = www.assetBundle;
                    www.Dispose();
                    if (_speechResources != null)
                        _speechResources.name = speachFile;
                    if (_speechResources != null && _speechResources.Contains("overrides"))
                    {
                        var overridesAsset = _speechResources.Load("overrides") as TextAsset;
                        if (overridesAsset != null)
                        {
                            var overridesDoc = new XmlDocument();
                            // With no resolver, the parser fetches no external DTDs or entities
                            // referenced by the overrides XML.
                            overridesDoc.XmlResolver = null;
                            overridesDoc.LoadXml(overridesAsset.text);
                            foreach (XmlElement overrideNode in overridesDoc.SelectNodes("overrides/override"))
                            {
                                var fileId = overrideNode.GetAttribute("fileId");
                                var alternatives = new List<string>();
                                foreach (XmlElement alternativeNode in overrideNode.SelectNodes("file"))
                                    alternatives.Add(alternativeNode.InnerText);
                                // A repeated fileId makes Dictionary.Add throw.
                                _speechAlternatives.Add(fileId, alternatives.ToArray());
                            }
                        }
                    }
                }
            }

            // _loadedSpeechLang holds the language that was actually loaded; if settings changed
            // _speechLang during the download, the load repeats for the new language. An empty
            // value means nothing was loaded and skips the retry.
            if (!string.IsNullOrEmpty(_loadedSpeechLang) && _loadedSpeechLang != _speechLang)
            {
                Debug.LogWarning("loadedSpeechLang = " + _loadedSpeechLang + " != " + _speechLang + " = settingsSpeechLang, reloading speechBundles.");
                yield return Application.RunAsync(LoadSpeachDataAsync());
            }
            Debug.Log("finished loading speech data");
            _loadingSpeechData = false;
        }

        protected override IEnumerator LoadEpisodeDataAsync(string episode)
        {
            if (_episodeResources != null)
            {
                _episodeResources.Unload(true);
                _episodeResources = null;
            }
            string resourcesFile = PathUtil.GetEpisodeResourcesFile(episode);
            if (Application.FileSystem.FileExists(resourcesFile))
            {
                // The bundle is loaded by AssetBundleLoader's coroutine and then fetched from it
                // by path; a missing file leaves _episodeResources null, so lookups fall back to
                // Resources.
                yield return Application.RunAsync(AssetBundleLoader.LoadAssetBundleAsync(resourcesFile));
                _episodeResources = AssetBundleLoader.FetchAssetBundle(resourcesFile);
                if (_episodeResources != null)
                    _episodeResources.name = resourcesFile;
            }
        }
    }
}
