/*
 * Caches asset bundles for one episode, keyed by chapter and then by location. GetBundle loads
 * bundles synchronously from the file system on demand, and the PreloadBundleAsync coroutine loads
 * them ahead of time. Both store into the same nested dictionary. SetEpisode unloads everything
 * before switching, so bundles cached for the previous episode are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData {
    public class AnimationAssetBundleCollection {
        private Dictionary<string, Dictionary<string, AssetBundle>> _bundles;
        private string _episode;

        public AnimationAssetBundleCollection() {
            _bundles = new Dictionary<string, Dictionary<string, AssetBundle>>();
        }

        public void SetEpisode(string episode) {
            UnloadAll();
            _episode = episode;
        }

        /// <summary>
        /// Returns true only when a bundle was newly loaded and stored. An already cached location
        /// and a missing file both return false, and the chapter dictionary is created even when
        /// loading fails.
        /// </summary>
        public bool Load(string chapter, string location) {

            if (!_bundles.ContainsKey(chapter)) _bundles.Add(chapter, new Dictionary<string, AssetBundle>());
            if (!_bundles[chapter].ContainsKey(location)) {
                var bundle = LoadBundle(_episode, chapter, location);
                if (bundle != null) {
                    _bundles[chapter].Add(location, bundle);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Coroutine that yields on the WWW download. A failed download is logged and not cached,
        /// so a later GetBundle tries the synchronous load again.
        /// </summary>
        public IEnumerator PreloadBundleAsync(string chapter, string location) {
            if (!_bundles.ContainsKey(chapter)) _bundles.Add(chapter, new Dictionary<string, AssetBundle>());
            if (!_bundles[chapter].ContainsKey(location)) {
                var path = PathUtil.GetChapterAnimationPath(_episode, chapter);
                var fullPath = PathUtil.CombinePath(path, location + ".data");
                WWW download = new WWW(fullPath);
                yield return download;
                AssetBundle bundle = download.assetBundle;
                if (bundle == null)
                    Debug.LogError("Could not load bundle " + fullPath);
                else {
                    bundle.name = fullPath;
                    _bundles[chapter].Add(location, bundle);
                }
                download.Dispose();
            }
        }

        /// <summary>
        /// Returns null when the .data file does not exist; GetBundle turns that into a logged
        /// error.
        /// </summary>
        private AssetBundle LoadBundle(string episode, string chapter, string location) {
            var path = PathUtil.GetChapterAnimationPath(episode, chapter);
            string bundlePath = Path.Combine(path, location + ".data");
            if (File.Exists(bundlePath)) {
                var bundle = AssetBundle.CreateFromFile(bundlePath);
                bundle.name = bundlePath;
                return bundle;
            } else
                return null;
        }

        public AssetBundle GetBundle(string chapter, string location) {
            if (!HasBundle(chapter, location)) {
                if (!Load(chapter, location)) {
                    Debug.LogError("Error loading Animation Bundle '" + _episode + "/" + chapter + "/" + location + "'!");
                    return null;
                }
            }
            return _bundles[chapter][location];
        }

        private bool HasBundle(string chapter, string location) {
            if (!_bundles.ContainsKey(chapter))
                return false;
            else if (!_bundles[chapter].ContainsKey(location))
                return false;
            else
                return true;
        }

        public void UnloadAll() {
            foreach (var chapter in _bundles.Values) { 
                // Unload(true) also destroys the objects already loaded from each bundle, so
                // assets taken from them earlier become invalid.
                foreach (var bundle in chapter.Values) bundle.Unload(true);
            }
            _bundles.Clear();
        }
    }
}
