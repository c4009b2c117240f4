/*
 * Holds the menu book's non-GUI settings as a ScriptableObject: animation speed, sound effects,
 * text colours and the page rectangles. Each page screen rect is its source rect shrunk by the
 * shared padding. GetSfx resolves a sound name to one clip, either an exact match or a random pick
 * among the names that start with it.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    /// <summary>
    /// Container for all Menu book settings that are not GUI elements
    /// </summary>
    public class GlobalSpecialMenuBookSettings : ScriptableObject {
        [System.Serializable]
        public class Padding
        {
            public int Top = 0;
            public int Bottom = 0;
            public int Right = 0;
            public int Left = 0;
        }
        [System.Serializable]
        public class Rect
        {
            public int X = 0;
            public int Y = 0;
            public int Width = 0;
            public int Height = 0;
            public Rect(int x, int y, int width, int height) {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }
            public int XMin { get { return X; }}
            public int XMax { get { return X + Width; } }
            public int YMin { get { return Y; } }
            public int YMax { get { return Y + Height; } }
            public static implicit operator UnityEngine.Rect(Rect r) {
                return new UnityEngine.Rect(r.X, r.Y, r.Width, r.Height);
            }
        }
        public float AnimationSpeed = 1.0f;

        public SfxCollection.Sfx[] SfxClips = null;
            
        public Color LabelTextColor;
        public Color DefaultTextColor;
		public Color HoverTextColor;
        public Color SelectedTextColor;
        public Color DisabledTextColor;
        /// <summary>
        /// Returns a new array on every read, in the order default, hover, selected, disabled.
        /// </summary>
        public Color[] TextColors { get {
            return new[] { DefaultTextColor, HoverTextColor, SelectedTextColor, DisabledTextColor };
        } }

		public Rect PageLeftSourceRect = null;
		public Rect PageRightSourceRect = null;
        public Rect PageFrontSourceRect = null;
        public Rect PageBackSourceRect = null;
        public Padding PageSourcePadding = null;
        /// <summary>
        /// For example, a source rect of (100, 50, 400, 600) with padding left 10, right 20, top 5
        /// and bottom 15 gives (110, 55, 370, 580). The left and back rects offset X by the left
        /// padding; the right and front rects offset it by the right padding.
        /// </summary>
        public Rect PageLeftScreenRect{ get { return new Rect(PageLeftSourceRect.X + PageSourcePadding.Left, PageLeftSourceRect.Y + PageSourcePadding.Top, PageLeftSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right), PageLeftSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom)); } }
        public Rect PageRightScreenRect { get { return new Rect(PageRightSourceRect.X + PageSourcePadding.Right, PageRightSourceRect.Y + PageSourcePadding.Top, PageRightSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right), PageRightSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom)); } }
        public Rect PageFrontScreenRect { get { return new Rect(PageFrontSourceRect.X + PageSourcePadding.Right, PageFrontSourceRect.Y + PageSourcePadding.Top, PageFrontSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right), PageFrontSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom)); } }
        public Rect PageBackScreenRect { get { return new Rect(PageBackSourceRect.X + PageSourcePadding.Left, PageBackSourceRect.Y + PageSourcePadding.Top, PageBackSourceRect.Width - (PageSourcePadding.Left + PageSourcePadding.Right), PageBackSourceRect.Height - (PageSourcePadding.Top + PageSourcePadding.Bottom)); } }
    
        public SfxCollection.Sfx GetSfx(string name)
        {
            if(SfxClips != null && SfxClips.Length > 0)
            {
                // An exact name wins. Only entries that are non-null and have a clip are
                // considered.
                SfxCollection.Sfx sfx = System.Array.Find(SfxClips, sfx1 => sfx1 != null && sfx1.Clip != null && sfx1.Name.Equals(name));
                if (sfx != null) 
                    return sfx;

                // Otherwise one entry whose name starts with the request is chosen at random. For
                // example, "click" can return "click1" or "click2". The integer Random.Range
                // excludes its upper bound, so the index stays in range.
                var choices = System.Array.FindAll(SfxClips, sfx2 => sfx2 != null && sfx2.Clip != null && sfx2.Name.StartsWith(name));
                if (choices.Length > 0)
                    return choices[Random.Range(0, choices.Length)];
            }
            return null;
        }
    }
}
