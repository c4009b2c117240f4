/*
 * Holds one flag per aspect ratio and, through IsSupported, answers whether the object is wanted
 * for a given aspect ratio name.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    ///   Add this component to something that should be disabled depending on the screen's aspect ratio
    /// </summary>
    [AddComponentMenu("GalsaNia/Aspect Ratio Filter")]
    public class AspectRatioFilter : MonoBehaviour
    {
        public bool asp_16_10 = true;
        public bool asp_16_9 = true;
        public bool asp_4_3 = true;
        public bool asp_5_4 = true;

        internal bool IsSupported(string aspectRatio)
        {
            switch (aspectRatio)
            {
                case Config.AspectRatio.asp_16_10:
                    return asp_16_10;
                case Config.AspectRatio.asp_16_9:
                    return asp_16_9;
                case Config.AspectRatio.asp_4_3:
                    return asp_4_3;
                case Config.AspectRatio.asp_5_4:
                    return asp_5_4;
            }
            // Any name that is not one of the four, including null, counts as supported, so an
            // unknown ratio never filters the object out.
            return true;
        }
    }
}
