/*
 * Lets implementations prepare a given asset in their own way.
 */
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core
{
    public interface IAssetPreparator
    {
        void PrepareAsset(Asset asset);
    }
}
