/*
 * Indexes asset bundles by resource id, so that a resource can be loaded by id without knowing
 * which bundle holds it. Each added bundle's main asset must be a text index that lists one id per
 * line. The index's own name and every listed id map to that bundle, and ids must be unique across
 * all bundles. Unload releases every bundle and leaves the container unusable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public class AssetBundleContainer
    {
        List<AssetBundle> bundles;
        Dictionary<string, AssetBundle> resources;

        public AssetBundleContainer()
        {
            bundles = new List<AssetBundle>();
            resources = new Dictionary<string, AssetBundle>();
        }

        public void AddBundle(AssetBundle bundle)
        {
            TextAsset indexAsset = bundle.mainAsset as TextAsset;
            if (indexAsset != null)
            {
                // The bundle is recorded before its index is read. If a duplicate id throws, the
                // bundle stays listed and the ids added before the duplicate stay mapped.
                bundles.Add(bundle);
                TextReader index = new StringReader(indexAsset.text);

                //add index itself for validation
                resources.Add(indexAsset.name, bundle);

                // Every line becomes a key, including an empty one; a repeat within this index or
                // from an earlier bundle throws.
                for (string line = index.ReadLine(); line != null; line = index.ReadLine())
                {
                    if (line == "leafids")
                        Debug.Log("found leafids in bundle: " + bundle.name);
                    if (!resources.ContainsKey(line))
                        resources.Add(line, bundle);
                    else
                        throw new Exception("duplicated resource def");
                }
            }
            else
            {
                throw new Exception("Asset Bundle missing Index");
            }
        }

        public void Unload()
        {
            foreach (var bundle in bundles)
            {
                // Passing true also destroys objects already loaded from the bundle.
                bundle.Unload(true);
            }
            bundles = null;
            resources = null;
        }

        /// <summary>
        /// Returns null for an unknown id. It also returns null, after logging a message, when the
        /// mapped bundle yields nothing of type T.
        /// </summary>
        public T GetResource<T>(string id) where T : UnityEngine.Object
        {
            AssetBundle result;
            if (resources.TryGetValue(id, out result))
            {
                var res = result.Load(id, typeof(T)) as T;
                if (res == null)
                    Debug.Log("unable to load resource from pack: " + id);
                return res;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns null for an unknown id, so callers must check before yielding on the request.
        /// </summary>
        internal AssetBundleRequest GetResourceAsync<T>(string id) where T : UnityEngine.Object
        {
            AssetBundle result;
            if (resources.TryGetValue(id, out result))
            {
                var res = result.LoadAsync(id, typeof(T));
                if (res == null)
                    Debug.Log("unable to load resource from pack: " + id);
                return res;
            }
            else
            {
                return null;
            }
        }
    }
}
