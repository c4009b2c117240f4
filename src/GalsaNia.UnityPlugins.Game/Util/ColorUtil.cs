/*
 * Colour helpers. ChangeAlpha returns a copy with a new alpha, since Color is a struct. Mix blends
 * each channel linearly without clamping delta, so delta 0.5 gives the midpoint and delta 2 goes
 * past the target colour.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util {
	public static class ColorUtil {
		public static Color ChangeAlpha(this Color c, float a) {
			c.a = a;
			return c;
		}

		public static Color Mix(Color from, Color to, float delta) {
			return new Color(
				from.r + delta * (to.r - from.r),
				from.g + delta * (to.g - from.g),
				from.b + delta * (to.b - from.b),
				from.a + delta * (to.a - from.a)
				);
		}
	}
}
