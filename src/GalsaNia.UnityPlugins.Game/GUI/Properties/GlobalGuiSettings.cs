/*
 * ScriptableObject asset with the GUI camera setup, the GUI layer mask, the font list and a
 * reference resolution that defaults to 1920x1080.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{

	public class GlobalGuiSettings : ScriptableObject
	{
		[System.Serializable]
		public class CameraSettings
		{
			public LayerMask		CullingMask;
			public string			Name = "Default Camera";
			public string			Tag = "Default";
			public int				Depth = 0;
		}
		
		public CameraSettings		GuiCameraSettings;
		public LayerMask 			GuiLayerMask;

		public List<GuiFont>		Fonts = new List<GuiFont>();
		public int					ReferenceHeight = 1080;
		public int					ReferenceWidth = 1920;
		public Rect					RenderTargetRect;


		/// <summary>
		/// Linear search by Name in which the first match wins; an unknown name falls back to
		/// Fonts[0], and on an empty list that index throws ArgumentOutOfRangeException.
		/// </summary>
		public GuiFont GetFont(string name)
		{
			foreach (GuiFont font in Fonts)
			{
				if (font.Name == name)
					return font;
			}
			return Fonts[0];
		}
	}
}
