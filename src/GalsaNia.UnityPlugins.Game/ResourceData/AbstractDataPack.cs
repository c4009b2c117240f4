/*
 * Fetches named assets from the loaded asset bundle and returns null when no bundle is loaded;
 * GetTexture can be overridden, while GetResource<T> serves any Unity object type.
 */
using System;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public abstract class AbstractDataPack : AbstractAssetBundlePack
    {
        public virtual UnityEngine.Texture2D GetTexture(string id)
        {
            if (Bundle != null)
                return Bundle.GetResource<Texture2D>(id);
            return null;
        }

		public T GetResource<T>(string id) where T : UnityEngine.Object {
			if (Bundle != null)
				return Bundle.GetResource<T>(id);
			return null;
		}
    }
}
