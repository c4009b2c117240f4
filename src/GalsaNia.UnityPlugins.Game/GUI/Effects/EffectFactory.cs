/*
 * Builds EaseEffect instances that animate "Alpha". The fade-in and fade-out helpers fix the range
 * at 0→1 or 1→0 and pass duration, blocking and the children flag through unchanged.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
    public class EffectFactory
    {
        public static EaseEffect AlphaFade(float from, float to, float duration, bool children=false, bool blocking = true)
        {
            return new EaseEffect("Alpha", from, to, duration, blocking){UpdateChildren=children};
        }

        public static EaseEffect AlphaFadeIn(float duration, bool children=false, bool blocking = true)
        {
            return AlphaFade(0, 1, duration, children, blocking);
        }

        public static EaseEffect AlphaFadeOut(float duration, bool children=false, bool blocking = true)
        {
            return AlphaFade(1, 0, duration, children, blocking);
        }
    }
}
