/*
 * Moves the attached camera each frame from gamepad axes, scaling every motion by sensitivity and
 * Time.deltaTime so speed does not depend on frame rate.
 */
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test {
    [RequireComponent(typeof (Camera))]
    public class ControllerCameraMovement : MonoBehaviour {
        public float sensitivity = 5;

        public void Update() {
            float Hors = Input.GetAxis("Axis 5"); //Right Joysticks. Left and Right
            float Vert = Input.GetAxis("Axis 4"); //Right Joysticks. Up and Down


            float RT = Input.GetAxis("Axis 3"); //Right Trigger.
            float LT = Input.GetAxis("Axis 6");
            float LB = Input.GetAxis("Axis 7");


            // The horizontal stick value turns the camera about its local X axis and the vertical
            // value about local Y; at sensitivity 5 and full deflection that is 5 degrees per
            // second.
            transform.Rotate(Hors * sensitivity * Time.deltaTime, Vert * sensitivity * Time.deltaTime, 0, Space.Self);

            // LT and LB move along negative local X and Y at a quarter of the forward speed that
            // RT gives along local Z.
            transform.Translate(-LT*sensitivity * Time.deltaTime *0.25f, -LB*sensitivity * Time.deltaTime *0.25f, RT * sensitivity * Time.deltaTime);
            
        }
    }
}
