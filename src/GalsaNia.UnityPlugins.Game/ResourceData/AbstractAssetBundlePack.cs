/*
 * Base for packs that load asset bundles from files into one container, created on the first
 * LoadBundle and shared by every later load.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public abstract class AbstractAssetBundlePack
    {
        private AssetBundleContainer _bundle;

        protected AssetBundleContainer Bundle { get { return _bundle; } }

        protected void LoadBundle(string path)
        {
            if (_bundle == null)
                _bundle = new AssetBundleContainer();
            _bundle.AddBundle(AssetBundle.CreateFromFile(path));
        }
    }
}
