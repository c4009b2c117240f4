using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// Asset which stores all necesseary data for a minigame
    /// </summary>
    public class Minigame : Asset
    {
        private string[] events;
        private Visualisation vis2D;

        /// <summary>
        /// Getter and Setter for all minigame events
        /// </summary>
        public string[] Events
        {
            get { return events; }
            set { events = value; }
        }

        /// <summary>
        /// Returns number of minigame events
        /// </summary>
        public int EventCount
        {
            // events starts as null, so this throws NullReferenceException until Events has been
            // set.
            get { return events.Length; }
        }

        /// <summary>
        /// Getter and Setter for 2d visualization with all background assets
        /// </summary>
        public Visualisation Background
        {
            get { return vis2D; }
            set
            {
                vis2D = value;

                // Pool is null until the asset has been added to a pool. Only after that is the
                // change reported through the pool's AssetChanged event.
                if (Pool != null)
                {
                    Pool.FireAssetChanged(this);
                }
            }
        }

        public Minigame() {}

        /// <summary>
        /// Checks if an asset is used in the background visualization
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public override bool UsesAsset(Asset a)
        {
            // With no background set, only the base check decides.
            return (vis2D != null && vis2D.UsesAsset(a)) || base.UsesAsset(a);
        }   
    }
}
