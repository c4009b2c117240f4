/*
 * Debug mode that marks the corners of the GUI system's safe frame with four small yellow squares,
 * toggled by a button in the debug view or by joystick button 7. The constructor builds the
 * texture before the sprites, because CreateSprite assigns it to each one. All four sprites start
 * hidden and every toggle flips each one, so they stay visible or hidden together.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;


namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class SafeAreaDebugMode : DebugMode
	{
		private const int BORDER = 1;

		private GuiSystem _guiSystem = null;
		private GuiSprite _safeAreaTL = null;
		private GuiSprite _safeAreaBL = null;
		private GuiSprite _safeAreaTR = null;
		private GuiSprite _safeAreaBR = null;
		private Texture2D _sfTex = null;

		public SafeAreaDebugMode(DebugView view):base(view)
		{
			 _guiSystem = view.Application.GuiSystem;
			 // A 16x16 solid yellow texture; Clamp wrap mode keeps sampling at the edges from
			 // wrapping around to the opposite side.
			 _sfTex = new Texture2D(16, 16);			
			 _sfTex.wrapMode = TextureWrapMode.Clamp;
			for(int x = 0; x < _sfTex.width; ++x) {
				for(int y = 0; y < _sfTex.height; ++y)
					_sfTex.SetPixel(x, y, Color.yellow);
			}
			_sfTex.Apply();

			 _safeAreaTL = CreateSprite(Container.VerticalAlignment.Top, Container.HorizontalAlignment.Left);
			 _safeAreaBL = CreateSprite(Container.VerticalAlignment.Bottom, Container.HorizontalAlignment.Left);
			 _safeAreaTR = CreateSprite(Container.VerticalAlignment.Top, Container.HorizontalAlignment.Right);
			 _safeAreaBR = CreateSprite(Container.VerticalAlignment.Bottom, Container.HorizontalAlignment.Right);

		}

		GuiSprite CreateSprite(Container.VerticalAlignment vAlign, Container.HorizontalAlignment hAlign) {
			GuiSprite sprite = _guiSystem.Application.GuiElementFactory.Create<GuiSprite>("DebugView/SafeArea", _guiSystem.SafeFrame);
			// Anchor and origin share the same alignment, so each square sits inside its corner of
			// the safe frame rather than straddling the edge.
			sprite.VAnchor = vAlign;
			sprite.HAnchor = hAlign;
			sprite.VOrigin = vAlign;
			sprite.HOrigin = hAlign;
			sprite.Width = 16;
			sprite.Height = 16;
			sprite.Visible = false;
			// Not pickable, so the markers are never chosen as GUI input targets.
			sprite.Pickable = false;		
			sprite.TextureAtlas = _sfTex;		

			return sprite;
		}

		
		#region DebugMode impl
		public override string Name
		{
			get { return "Safe Area"; }
		}
		
		public override string Description
		{
			get { return "Show the current active safe area."; }
		}
		
		public override void Update ()
		{
			if(Input.GetKeyDown(KeyCode.JoystickButton7)) {
				 _safeAreaTL.Visible = !_safeAreaTL.Visible;
				 _safeAreaBL.Visible = !_safeAreaBL.Visible;
				 _safeAreaTR.Visible = !_safeAreaTR.Visible;
				 _safeAreaBR.Visible = !_safeAreaBR.Visible;
			}
		}

		public override void PrintContent()
		{
			if(_guiSystem != null) {
				if(GUILayout.Button("Show/hide safe area", GUILayout.Width(200))) {
					 _safeAreaTL.Visible = !_safeAreaTL.Visible;
					 _safeAreaBL.Visible = !_safeAreaBL.Visible;
					 _safeAreaTR.Visible = !_safeAreaTR.Visible;
					 _safeAreaBR.Visible = !_safeAreaBR.Visible;
				}
			}
		}
		#endregion
	}
}
