using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// Base class for platform specific controller providers. Defines
    /// Controller input mapping. 
    /// </summary>
    public class ControllerInputProvider : AbstractInputProvider
    {
        /// <summary>
        /// Updates the action mapping, call this once during Update()
        /// in the new frame.
        /// </summary>
        public override void Update()
        {
            // The base clears the masks first and the mapping then fills them. Reversing the order
            // would erase this frame's input.
            base.Update();

            UpdateActionMapping();
        }

        private void UpdateActionMapping()
        {
            // MainAction and SelectAction share button 0, and SecondaryAction and BackAction share
            // button 1, so one press sets both flags.
            MapAction(InputAction.MainAction, KeyCode.JoystickButton0);       // Xbox: A     PS: Cross
            MapAction(InputAction.SecondaryAction, KeyCode.JoystickButton1);  // Xbox: B     PS: Circle
            MapAction(InputAction.SelectAction, KeyCode.JoystickButton0);     // Xbox: A     PS: Cross
            MapAction(InputAction.BackAction, KeyCode.JoystickButton1);       // Xbox: B     PS: Circle
            MapAction(InputAction.PreviousAction, KeyCode.JoystickButton4);   // Xbox: LB    PS: L1
            MapAction(InputAction.NextAction, KeyCode.JoystickButton5);       // Xbox: RB    PS: R1
            MapAction(InputAction.InvetoryAction, KeyCode.JoystickButton3);   // Xbox: Y     PS: Triangle
            MapAction(InputAction.HotspotAction, KeyCode.JoystickButton2);    // Xbox: X     PS: Square
            MapAction(InputAction.NotebookAction, KeyCode.JoystickButton6);   // Xbox: -     PS: Share
            MapAction(InputAction.EscapeAction, KeyCode.JoystickButton7);     // Xbox: +     PS: Option
            MapAction(InputAction.BugreportAction, KeyCode.F12);              // Keyboard: F12
        }

        public override Vector2 GetMainVector()
        {
            return new Vector2(Input.GetAxis(MAIN_AXIS_X), Input.GetAxis(MAIN_AXIS_Y));
        }

        public override Vector2 GetSecondaryVector()
        {
            return new Vector2(Input.GetAxis(SECONDARY_AXIS_X), Input.GetAxis(SECONDARY_AXIS_Y));
        }

        public override float GetTriggerAxis()
        {
            return Input.GetAxis(TRIGGER_AXIS);
        }

        public override Vector2? GetCursorPosition()
        {
            // no actual cursor on controller platform
            return null;
        }


        /// <summary>
        /// These names must match axes defined in the Input Manager, or Input.GetAxis throws.
        /// </summary>
        private const string MAIN_AXIS_X      = "Axis 1";
        private const string MAIN_AXIS_Y      = "Axis 2";
        private const string SECONDARY_AXIS_X = "Axis 4";
        private const string SECONDARY_AXIS_Y = "Axis 5";
        private const string TRIGGER_AXIS     = "Axis 3";
    }
}
