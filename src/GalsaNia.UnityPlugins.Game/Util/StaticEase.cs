/*
 * Sine ease-out from begin to end; at t of 0.5 it reaches about 71% of the way.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
  public class StaticEase
  {
    public static float EaseSin(float begin, float end, float t)
    {
      return begin + (end - begin) * ((float)Math.Sin(t * 0.5 * Math.PI));

    }
  }
}
