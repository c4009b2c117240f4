/*
 * Serializable screen margins, each a fraction of the screen measured inward from its own edge,
 * converted implicitly to a pixel Rect using the current screen size.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    [Serializable]
    public class RelativeRect
    {
        public float top = 0;
        public float left = 0;
        public float bottom = 0;
        public float right = 0;

        public float TopPos { get { return top; } }
        public float LeftPos { get { return left; } }
        /// <summary>
        /// Bottom and right are stored as margins, so their positions are 1 minus the margin.
        /// </summary>
        public float BottomPos { get { return 1.0f - bottom; } }
        public float RightPos { get { return 1.0f - right; } }

        /// <summary>
        /// Subtracts the other rect's margins, which grows the area outward; negative results reach
        /// past the screen edge.
        /// </summary>
        public RelativeRect Expand(RelativeRect rect)
        {
            return new RelativeRect()
            {
                top = top - rect.top,
                left = left - rect.left,
                bottom = bottom - rect.bottom,
                right = right - rect.right,
            };
        }

        /// <summary>
        /// On a 1920x1080 screen with every margin at 0.1, this yields Rect(192, 108, 1536, 864).
        /// </summary>
        public static implicit operator Rect(RelativeRect rect)
        {
            float top = Screen.height * rect.top;
            float left = Screen.width * rect.left;
            float bottom = Screen.height - Screen.height * rect.bottom;
            float right = Screen.width - Screen.width * rect.right;
            return new Rect(left, top, right - left, bottom - top);
        }
    }
}
