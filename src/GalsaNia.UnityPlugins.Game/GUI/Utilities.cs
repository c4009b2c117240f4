/*
 * Layout helpers for GUI containers: they shift a container back inside a frame, collect the
 * screen rects of visible, substantial drawables in an element tree, and nudge a rect off the
 * rects it overlaps. ClampAndAvoid chains these. It clamps first, then uses Avoid to search up to
 * ten levels deep for a position clear of the given rects, and moves the container by the integer
 * difference. Align holds presets that set a container's vertical and horizontal anchor and origin
 * to the same side.
 */
using GalsaNia.UnityPlugins.Game.GUI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public static class Utilities
    {
        /// <summary>
        /// Edges are checked left, top, right, then bottom, and each shift is truncated to int.
        /// Example: a left edge at 10.6 in a frame starting at 12 moves X by (int)1.4 = 1.
        /// </summary>
        public static void Clamp(Container container, Rect frame)
        {
            if (container.ScreenTopLeft.x < frame.xMin)
                container.X += (int)(frame.xMin - container.ScreenTopLeft.x);
            if (container.ScreenTopLeft.y < frame.yMin)
                container.Y += (int)(frame.yMin - container.ScreenTopLeft.y);
            if (container.ScreenBottomRight.x > frame.xMax)
                container.X += (int)(frame.xMax - container.ScreenBottomRight.x);
            if (container.ScreenBottomRight.y > frame.yMax)
                container.Y += (int)(frame.yMax - container.ScreenBottomRight.y);
        }

        /// <summary>
        /// The point moves by the truncated distance, so fractional points can stay slightly
        /// outside. Example: x = 3.5 with xMin 5 gives 3.5 + 1 = 4.5.
        /// </summary>
        public static Vector2 Clamp(Vector2 pos, Rect frame)
        {
            if (pos.x < frame.xMin)
                pos.x = pos.x + (int)(frame.xMin - pos.x);
            if (pos.y < frame.yMin)
                pos.y = pos.y + (int)(frame.yMin - pos.y);
            if (pos.x > frame.xMax)
                pos.x = pos.x + (int)(frame.xMax - pos.x);
            if (pos.y > frame.yMax)
                pos.y = pos.y + (int)(frame.yMax - pos.y);
            return pos;
        }

        /// <summary>
        /// Walks depth-first, parent before children; an invisible or non-substantial element is
        /// skipped, but its children are still visited.
        /// </summary>
        public static IEnumerable<Rect> GetAllVisibleRects(AbstractGuiElement root)
        {
            if (root is Drawable && (root as Drawable).Visible && (root as Drawable).Substantial)
            {
                yield return root.ScreenRect;
            }
            foreach (var child in root.Children)
            {
                foreach (var childRect in GetAllVisibleRects(child))
                {
                    yield return childRect;
                }
            }
        }

        /// <summary>
        /// Example: 2.3 gives 3, -2.3 gives -3, and 0 gives 0.
        /// </summary>
        static float RoundAwayFromZero(float value)
        {
            return Mathf.Sign(value) * Mathf.CeilToInt(Mathf.Abs(value));
        }

        /// <summary>
        /// Returns null when depth runs out or rect overlaps none of the avoids. Otherwise it
        /// resolves only the first overlapping rect by trying a horizontal and a vertical shift,
        /// each refined recursively with one less depth. Every call can branch twice, so depth 10
        /// can reach up to 2^10 leaf calls.
        /// </summary>
        public static Rect? Avoid(Rect rect, Rect clamp, IEnumerable<Rect> avoids, int depth)
        {
            --depth;
            if (depth < 0)
                return null;

            float xOffset = 0;
            float yOffset = 0;
            Rect? answerX = null;
            Rect? answerY = null;
            foreach (var avoid in avoids)
            {
                // Rects count as overlapping when an edge of one lies strictly inside the other on
                // both axes, or when either contains the other's centre. Because the comparisons
                // are strict, rects that only touch do not count.
                var shouldAvoidThisRect = (rect.xMax > avoid.xMin && rect.xMax < avoid.xMax || avoid.xMax > rect.xMin && avoid.xMax < rect.xMax) && (rect.yMax > avoid.yMin && rect.yMax < avoid.yMax || avoid.yMax > rect.yMin && avoid.yMax < rect.yMax) || rect.Contains(avoid.center) || avoid.Contains(rect.center);
                if (shouldAvoidThisRect)
                {
                    // Each shift points towards the clamp's centre. Example: rect x 10..30, avoid
                    // x 20..50, clamp centred at 100: offset = 50 - 10 = 40, giving x 50..70.
                    xOffset = RoundAwayFromZero(rect.center.x < clamp.center.x ? avoid.xMax - rect.xMin : avoid.xMin - rect.xMax);
                    yOffset = RoundAwayFromZero(rect.center.y < clamp.center.y ? avoid.yMax - rect.yMin : avoid.yMin - rect.yMax);

                    answerX = new Rect(rect.xMin + xOffset, rect.yMin, rect.width, rect.height);
                    var nextLevelX = Avoid(answerX.Value, clamp, avoids, depth);
                    if (nextLevelX != null)
                        answerX = nextLevelX;

                    answerY = new Rect(rect.xMin, rect.yMin + yOffset, rect.width, rect.height);
                    var nextLevelY = Avoid(answerY.Value, clamp, avoids, depth);
                    if (nextLevelY != null)
                        answerY = nextLevelY;

                    // The candidate lying fully inside clamp wins. If both or neither fit, the one
                    // whose centre moved less wins, and a tie goes to the vertical shift.
                    if (ContainsRect(clamp, answerX) && !ContainsRect(clamp, answerY))
                        return answerX;
                    if (ContainsRect(clamp, answerY) && !ContainsRect(clamp, answerX))
                        return answerY;

                    if (Vector2.Distance(rect.center, answerX.Value.center) < Vector2.Distance(rect.center, answerY.Value.center))
                        return answerX;
                    else
                        return answerY;
                }
            }
            return null;
        }

        /// <summary>
        /// Only two opposite corners are tested. Rect.Contains includes the min edge and excludes
        /// the max edge, so a rect flush with clamp's right or bottom edge is rejected.
        /// </summary>
        static bool ContainsRect(Rect container, Rect? contained)
        {
            if (contained == null)
                return false;

            return container.Contains(new Vector2(contained.Value.xMin, contained.Value.yMin)) && container.Contains(new Vector2(contained.Value.xMax, contained.Value.yMax));
        }

        public static void ClampAndAvoid(Container container, Rect clamp, IEnumerable<Rect> avoids)
        {
            Utilities.Clamp(container, clamp);
            var rect = container.ScreenRect;
            var newRect = Utilities.Avoid(rect, clamp, avoids, 10);

            if (newRect != null)
            {
                // The container moves by the truncated difference, so it may not land exactly on
                // newRect.
                container.X += (int)(newRect.Value.xMin - rect.xMin);
                container.Y += (int)(newRect.Value.yMin - rect.yMin);
            }
        }

        public static class Align
        {
            public static void TopLeft(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Top;
                c.VOrigin = Container.VerticalAlignment.Top;
                c.HAnchor = Container.HorizontalAlignment.Left;
                c.HOrigin = Container.HorizontalAlignment.Left;
            }

            public static void TopRight(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Top;
                c.VOrigin = Container.VerticalAlignment.Top;
                c.HAnchor = Container.HorizontalAlignment.Right;
                c.HOrigin = Container.HorizontalAlignment.Right;
            }

            public static void BottomLeft(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Bottom;
                c.VOrigin = Container.VerticalAlignment.Bottom;
                c.HAnchor = Container.HorizontalAlignment.Left;
                c.HOrigin = Container.HorizontalAlignment.Left;
            }

            public static void BottomRight(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Bottom;
                c.VOrigin = Container.VerticalAlignment.Bottom;
                c.HAnchor = Container.HorizontalAlignment.Right;
                c.HOrigin = Container.HorizontalAlignment.Right;
            }

            public static void CenterCenter(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Center;
                c.VOrigin = Container.VerticalAlignment.Center;
                c.HAnchor = Container.HorizontalAlignment.Center;
                c.HOrigin = Container.HorizontalAlignment.Center;
            }

            public static void CenterLeft(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Center;
                c.VOrigin = Container.VerticalAlignment.Center;
                c.HAnchor = Container.HorizontalAlignment.Left;
                c.HOrigin = Container.HorizontalAlignment.Left;
            }

            public static void CenterRight(Container c)
            {
                c.VAnchor = Container.VerticalAlignment.Center;
                c.VOrigin = Container.VerticalAlignment.Center;
                c.HAnchor = Container.HorizontalAlignment.Right;
                c.HOrigin = Container.HorizontalAlignment.Right;
            }
        }
    }
}
