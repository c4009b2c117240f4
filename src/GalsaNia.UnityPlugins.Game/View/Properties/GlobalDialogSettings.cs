/*
 * Asset holding shared dialog text settings: text styles, font size, kerning offset, line spacing,
 * fixed and relative width, padding, and fill and border color lists.
 */
using GalsaNia.UnityPlugins.Game.GUI.Markup;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalDialogSettings : ScriptableObject
    {
		public TextStyle[] Styles;
		public int FontSize = 24;
		public float KerningOffset = 0f;
		public int LineSpacing = 30;
    	public int Width = 300;
    	public float RelativeWidth = 0.6f;
    	public int Padding = 20;
    	public Color[] Colors = null;
    	public Color[] BorderColors = null;
    }
}
