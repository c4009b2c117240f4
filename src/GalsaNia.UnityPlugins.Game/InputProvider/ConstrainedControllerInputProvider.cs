using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// Specialized version of a Controller Provider to allow for multiple connected
    /// controllers. Parametrized for buttons and axis configurations. Can be used in Multiplayer
    /// scenarios to account for differences among input devices.
    /// </summary>
    public class ConstrainedControllerInputProvider : ControllerInputProvider
    {
        protected int _axisIndex;              // offset of axis to query
        protected int _buttonIndex;            // offset of button to take as input

        private string _constrained_main_axis_x;      // local axis, coverted to global axis at runtime via axis index
        private string _constrained_main_axis_y;      // local axis, coverted to global axis at runtime via axis index
        private string _constrained_secondary_axis_x; // local axis, coverted to global axis at runtime via axis index
        private string _constrained_secondary_axis_y; // local axis, coverted to global axis at runtime via axis index
        protected string _constrained_trigger_axis;   // local axis, coverted to global axis at runtime via axis index

        /// <summary>
        /// Construct a new constrained controller provider by giving it a specific axis and button index.
        /// </summary>
        /// <param name="axisIndex">Offset to axis entries to query.</param>
        /// <param name="buttonIndex">Offset to button entries to query.</param>
        public ConstrainedControllerInputProvider(int axisIndex, int buttonIndex)
        {
            _axisIndex   = axisIndex;
            _buttonIndex = buttonIndex; 

            // For example, axisIndex 2 gives "Axis 2 1". Each generated name must exist as an
            // Input Manager axis, or Input.GetAxis throws.
            _constrained_main_axis_x = "Axis " + _axisIndex + " 1";
            _constrained_main_axis_y = "Axis " + _axisIndex + " 2";
            _constrained_secondary_axis_x = "Axis " + _axisIndex + " 4";
            _constrained_secondary_axis_y = "Axis " + _axisIndex + " 5";
            // The trigger uses axis 3, matching TRIGGER_AXIS in the base class.
            _constrained_trigger_axis = "Axis " + _axisIndex + " 3";
        }


        /// <summary>
        /// Adds the button index constraint to given keycode.
        /// </summary>
        protected override void MapAction(InputAction action, KeyCode code)
        {
            // Each button index shifts the keycode by 20. For example, index 1 turns
            // JoystickButton0 into Joystick1Button0.
            code = (KeyCode)((int)code + 20 * _buttonIndex);

            base.MapAction(action, code);
        }


        public override Vector2 GetMainVector()
        {
            return new Vector2(Input.GetAxis(_constrained_main_axis_x), Input.GetAxis(_constrained_main_axis_y));
        }

        public override Vector2 GetSecondaryVector()
        {
            return new Vector2(Input.GetAxis(_constrained_secondary_axis_x), Input.GetAxis(_constrained_secondary_axis_y));
        }

        public override float GetTriggerAxis()
        {
            return Input.GetAxis(_constrained_trigger_axis);
        }
    }
}
