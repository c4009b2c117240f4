/*
 * A GUI element that always takes up exactly its parent's screen rectangle.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Book
{
	public class Page : AbstractGuiElement
	{
	    public Page(string name) : base(name)
	    {
	    }

	    public override Rect ScreenRect
	    {
	        get { return Parent.ScreenRect; }
	    }
	}
}
