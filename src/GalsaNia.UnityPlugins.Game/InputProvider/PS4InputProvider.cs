using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    /// <summary>
    /// Hardware specific implementation of input processing for the PS4
    /// platform. Treats additional Axis properly and allows for multi-controller
    /// support via constrained behavior.
    /// </summary>
    public class PS4InputProvider : ConstrainedControllerInputProvider
    {
        /// <summary>
        /// Axis index 0 and button index 1, so buttons are read from the joystick-1 keycodes.
        /// </summary>
        public PS4InputProvider() :
            base(0, 1)
        {

        }

        public override float GetTriggerAxis()
        {
            // The shared trigger axis and the PS4 axis are added together, so input on either one
            // moves the result.
            return Input.GetAxis(_constrained_trigger_axis) + Input.GetAxis(_ps4_trigger_axis);
        }

        private string _ps4_trigger_axis    = "PS4 Axis 8";
    }
}
