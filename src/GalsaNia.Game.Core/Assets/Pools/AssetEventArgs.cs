/*
 * wraps a single asset, settable after construction, as the payload of an asset-related event.
 */
using System;

namespace GalsaNia.Game.Core.Assets.Pools
{
    public class AssetEventArgs : EventArgs
    {
        private Asset asset;

        public Asset Asset
        {
            get { return asset; }
            set { asset = value; }
        }

        public AssetEventArgs(Asset a)
        {
            this.asset = a;
        }
    }
}
