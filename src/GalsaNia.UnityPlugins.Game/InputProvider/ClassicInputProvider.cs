/*
 * Maps mouse buttons and keys to input actions every frame and reports the mouse as the cursor. It
 * has no analog sticks or triggers, so its vectors and trigger axis are zero.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// Mouse and keyboard input: the cursor picks, the left button uses, the right button examines.
    /// </summary>
    public class ClassicInputProvider : AbstractInputProvider
    {
        public override void Update()
        {
            base.Update();

            // Button 0 feeds both MainAction and SelectAction.
            MapAction(InputAction.MainAction, 0);
            MapAction(InputAction.SelectAction, 0);
            MapAction(InputAction.SecondaryAction, 1);
            MapAction(InputAction.EscapeAction, KeyCode.Escape);
            MapAction(InputAction.BackAction, KeyCode.Backspace);
            MapAction(InputAction.HotspotAction, KeyCode.Space);
            MapAction(InputAction.InvetoryAction, KeyCode.I);
            MapAction(InputAction.BugreportAction, KeyCode.F12);
        }

        public override Vector2 GetMainVector()
        {
            return Vector2.zero;
        }

        public override Vector2 GetSecondaryVector()
        {
            return Vector2.zero;
        }

        public override float GetTriggerAxis()
        {
            return 0;
        }

        public override Vector2? GetCursorPosition()
        {
            // Never null: the Vector3 mouse position is converted to a Vector2, which drops z.
            return Input.mousePosition;
        }
    }
}
