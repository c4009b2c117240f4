using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
	/// <summary>
	/// Margin element class, to ease the alignment of partial elements within a viewport.
	/// </summary>
	public class Margin : AbstractGuiElement
	{
        private int _top;
        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>
        /// The top.
        /// </value>
		public int Top { get { return _top; } set { _top = value; UpdateProperties(); } }

        private int _bottom;
        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>
        /// The bottom.
        /// </value>
		public int Bottom { get { return _bottom; } set { _bottom = value; UpdateProperties(); } }

        private int _left;
        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>
        /// The left.
        /// </value>
		public int Left { get { return _left; } set { _left = value; UpdateProperties(); } }

        private int _right;
        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>
        /// The right.
        /// </value>
		public int Right { get { return _right; } set { _right = value; UpdateProperties(); } }

        /// <summary>
        /// Insets the parent's rect by the four margins. For example, parent (x 0, y 0, w 100, h
        /// 50) with Left 10, Right 5, Top 2, Bottom 3 gives (x 10, y 2, w 85, h 45).
        /// </summary>
        public override Rect ScreenRect
        {
            get
            {
                if (this.Parent != null)
                {
                    Rect parentRect = this.Parent.ScreenRect;

                    // Setting xMin or yMin keeps the opposite edge fixed, so the order of these
                    // four lines does not matter. Margins wider than the parent produce a negative
                    // size.
                    parentRect.xMin += _left;
                    parentRect.xMax -= _right;
                    parentRect.yMin += _top;
                    parentRect.yMax -= _bottom;

                    return parentRect;
                }
                else
                    return new Rect();
            }
        }

        public Margin(string name)
			: base(name)
		{

		}
	}
}
