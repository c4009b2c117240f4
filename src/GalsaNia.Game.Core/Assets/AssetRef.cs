/*
 * Holds a reference to an asset as a pool plus an id string, and looks up the actual asset through
 * the pool on each read. The id "none" marks an empty reference. The constructors and the
 * ReferencedAsset setter keep pool and id in step. ToString shows the asset's display name when
 * the reference resolves, and the raw id otherwise.
 */
using System;
using GalsaNia.Game.Core.Assets.Pools;
using System.ComponentModel;

using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Assets
{
    public class AssetRef
    {
        private BaseAssetPool pool;
        private String assetId;

        public BaseAssetPool Pool
        {
            get { return pool; }
            set { pool = value; }
        }
        
        [Browsable(false)]
        public string AssetId
        {
            get { return assetId; }
            set { assetId = value; }
        }

        public Asset ReferencedAsset
        {
            get
            {
                if (pool == null)
                    return null;
                // The lookup runs on every read, so the result follows the pool's current
                // contents. Without a pool the result is null even when an id is set.
                return pool.GetAssetById(assetId);
            }

            set
            {
                if (value != null)
                {
                    assetId = value.Id;
                    pool = value.Pool;
                }
                else
                {
                    // Clearing the reference keeps the old pool, so setting an id alone later is
                    // enough to point it at an asset again.
                    assetId = "none";
                }
            }
        }

        public AssetRef()
        {
            pool = null;
            AssetId = "none";
        }

        /// <summary>
        /// Copies both fields, so a later AssetId change on one reference does not affect the
        /// other.
        /// </summary>
        public AssetRef(AssetRef orig)
        {
            pool = orig.pool;
            assetId = orig.assetId;
        }

        public AssetRef(Asset a)
            : this()
        {
            if (a != null)
            {
                pool = a.Pool;
                AssetId = a.Id;
            }
        }

        public AssetRef(BaseAssetPool assetPool)
        {
            pool = assetPool;
            AssetId = "none";
        }

        public override string ToString()
        {
            Asset asset = ReferencedAsset;
            if (asset != null)
            {
                return asset.Displayname;
            }
            else
            {
                return AssetId;
            }
        }
    }
}
