/*
 * Debug mode that switches image effects on scene cameras from keyboard or gamepad input. Update
 * polls keys each frame: G or joystick button 3 toggles all effects, right arrow or button 1
 * raises the selection index, and left arrow or button 2 lowers it. Disabled cameras and those
 * tagged BgCamera or GuiCamera are skipped both when drawing and when toggling.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    internal class PostFxDebugMode : DebugMode
    {
        private int _selectedFX = 10000;

        public override string Name
        {
            get { return "PostFX"; }
        }

        public override string Description
        {
            get { return "[A] Toggle\n[X] Previous\n[B] Next\n[Y] Toggle All"; }
        }

        public PostFxDebugMode(DebugView view)
            :
                base(view)
        {
        }

        public override void Update()
        {
            if (Input.GetKeyDown(KeyCode.G) ||
                Input.GetKeyDown(KeyCode.JoystickButton3))
                ToggleAll();
            if (Input.GetKeyDown(KeyCode.RightArrow) ||
                Input.GetKeyDown(KeyCode.JoystickButton1)) //B
                NextFx();
            if (Input.GetKeyDown(KeyCode.LeftArrow) ||
                Input.GetKeyDown(KeyCode.JoystickButton2))
                PreviousFx();
        }

        public override void PrintContent()
        {
            // Takes the first enabled camera not tagged BgCamera or GuiCamera, in
            // FindObjectsOfType order.
            Camera activeCamera = null;

            // if no camera is found, error out
            foreach (Camera cam in Object.FindObjectsOfType(typeof (Camera)))
            {
                if (cam.enabled && cam.tag != "BgCamera" && cam.tag != "GuiCamera")
                {
                    activeCamera = cam;
                    break;
                }
            }
            if (activeCamera == null)
            {
                GUILayout.Label("No Camera enabled!");
                return;
            }
        }

        private void NextFx()
        {
            _selectedFX++;
        }

        private void PreviousFx()
        {
            _selectedFX--;
        }

        private void ToggleAll()
        {
            foreach (Camera cam in Object.FindObjectsOfType(typeof(Camera)))
            {
                if (cam.enabled && cam.tag != "BgCamera" && cam.tag != "GuiCamera")
                {
                    // Each camera's ImageEffects is flipped on its own, so cameras in different
                    // states stay different after a toggle; cameras without the component are left
                    // alone.
                    ImageEffects fx = cam.GetComponent<ImageEffects>();
                    if (fx != null)
                        fx.enabled = !fx.enabled;
                }
            }
        }
    }
}
