/*
 * Hosts a GUI screen on the attached camera. SetComponent builds the screen from the supplied
 * GuiSystem, the camera and TargetRect; after that, Update renders it every frame. Before
 * SetComponent, Update does nothing, and AddChild must not be called because the screen does not
 * exist yet.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Gui
{
    [RequireComponent(typeof(Camera))]
    public class GuiScreen : MonoBehaviour, IApplicationComponentBehaviour<GuiSystem>
    {
        public string Identifier = "default";
        public Rect TargetRect = new Rect();

        public GUI.Screen Screen { get { return _screen; } }

        private GUI.Screen _screen = null;
        private GuiSystem _guiSystem = null;

        // Use this for initialization
        public void Start()
        {
        }

        // Update is called once per frame
        public void Update()
        {
            if (_screen == null)
                return;
            
            _screen.Render();
        }

        public void AddChild(GUI.AbstractGuiElement child)
        {
            _screen.AddChild(child);
        }

        /// <see cref="IApplicationComponentBehaviour" />
        public void SetComponent(GuiSystem component)
        {
            _guiSystem = component;
            _screen = new GUI.Screen(_guiSystem, camera);
            // The Rect's float width and height are truncated to int, so a width of 640.7 becomes
            // 640.
            _screen.SetScreenDimensions((int)TargetRect.width, (int)TargetRect.height);
            _screen.SetTargetRect( TargetRect );
        }
    }
}
