/*
 * Tuning values for the credits, kept as a Unity asset: content width, scroll speed, three
 * paddings, and a font name and size for titles, functions, names and group names.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class GlobalCreditsSettings : ScriptableObject
    {
    	public int ContentWidth = 1200;
    	public float ScrollSpeed = 60f;

    	public int ElementPadding = 60;
    	public int FunctionPadding = 40;
    	public int NamePadding = 10;

    	public string TitleFontName = "book";
    	public int TitleFontSize = 48;
    	public string FunctionFontName = "default";
    	public int FunctionFontSize = 32;
    	public string NameFontName = "default";
    	public int NameFontSize = 28;
    	public string GroupNameFontName = "default";
    	public int GroupNameFontSize = 24;
    }
}
