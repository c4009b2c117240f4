/*
 * Reports whether its object should be enabled at a given quality level, using three per-level
 * flags that all default to on.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    ///   Add this component to something that should be disabled depending on quality level
    /// </summary>
    [AddComponentMenu("GalsaNia/Quality Tag")]
    public class QualityTag : MonoBehaviour
    {

        public bool low = true;
        public bool medium = true;
        public bool high = true;

        internal bool IsSupported(QualityManager.QualityLevel quality)
        {
            if (quality == QualityManager.QualityLevel.Low && low)
            {
                return true;
            }
            
            if (quality == QualityManager.QualityLevel.Medium && medium)
            {
                return true;
            }
            
            if (quality == QualityManager.QualityLevel.High && high)
            {
                return true;
            }

            // Ultra has no flag of its own and follows high, so with high set to false Ultra also
            // returns false.
            if (quality == QualityManager.QualityLevel.Ultra && high)
            {
                return true;
            }
            // Reached when the level's flag is off or the level is none of the four.
            return false;
        }
    }
}
