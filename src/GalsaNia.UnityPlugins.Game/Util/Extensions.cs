/*
 * Converts Pixelpracht vectors and colours to Unity types and back. Casting double to float drops
 * precision beyond float, while converting Unity vectors to double widens exactly.
 */
using Pixelpracht.Geometry2D;
using Pixelpracht.Drawing;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public static class Extensions
	{
		public static global::UnityEngine.Vector2 ToUnityVector (this Vector2D v)
		{
			return new global::UnityEngine.Vector2 ((float)v.X, (float)v.Y);
		}

		public static Vector2D ToPixelprachtVector (this global::UnityEngine.Vector2 v)
		{
			return new Vector2D ((double)v.x, (double)v.y);
		}

		public static global::UnityEngine.Color ToUnityColor (this Pixelpracht.Drawing.Color c)
		{
			return new global::UnityEngine.Color ((float)c.Red, (float)c.Green, (float)c.Blue, (float)c.Alpha);
		}

	}
}
