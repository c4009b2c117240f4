/*
 * True when a lies strictly within b ± b·tolerance; b 10 with tolerance 0.1 accepts only values
 * between 9 and 11.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class MathHelper { 
        public static bool Alomost(float a, float b, float tolerance)
        {
            return a > b - b * tolerance && a < b + b * tolerance;
        }
    }
}
