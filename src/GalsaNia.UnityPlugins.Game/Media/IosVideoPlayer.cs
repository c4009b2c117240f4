/*
 * Video player derived from AbstractVideoPlayer whose Canves texture is always null; it adds no
 * other behavior.
 */
using GalsaNia.UnityPlugins.Game.Util;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
    public class IosVideoPlayer : AbstractVideoPlayer
    {
        public IosVideoPlayer(AbstractGameApplication application)
            : base(application)
        {
           
        }

        public override Texture Canves
        {
            get
            {
                return null;
            }
        }
    }
}
