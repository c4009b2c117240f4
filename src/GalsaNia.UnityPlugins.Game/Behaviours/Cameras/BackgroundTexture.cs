/*
 * After the attached camera finishes rendering, draws the assigned texture stretched over the full
 * screen in pixel coordinates, then restores the previous GL matrices.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("GalsaNia/Camera/Background Texture")]
    public class BackgroundTexture : MonoBehaviour
    {
        public Texture texture;

        void OnPostRender()
        {
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture);
            GL.PopMatrix();
        }
    }
}
