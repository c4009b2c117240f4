/*
 * An asset holding a list of GuiFont entries. GetFont returns the first entry whose name matches
 * exactly, or null when none does.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    public class FontOverride : ScriptableObject
    {
        public List<GuiFont> Fonts = new List<GuiFont>();

        public GuiFont GetFont(string name)
        {
            foreach (var font in Fonts)
		        if(font.Name == name)
			        return font;
		    return null;
        }
    }
}
