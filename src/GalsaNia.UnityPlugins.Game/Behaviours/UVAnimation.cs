/*
 * Scrolls a texture offset on the renderer's material by movementU and movementV per second.
 */
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class UVAnimation : MonoBehaviour
    {
        public string texturePropertyName;
        public float movementU = 0.0f;
        public float movementV = 0.0f;
        private Vector2 offset = new Vector2();
        
        void Update()
        {
            if (renderer == null) return;

            offset.x += movementU * Time.deltaTime % 1.0f;
            offset.y += movementV * Time.deltaTime % 1.0f;

            // Wraps the offset into (-1, 1); for example, 0.9 + 0.2 gives 1.1, which becomes 0.1.
            offset.x %= 1.0f;
            offset.y %= 1.0f;

            renderer.material.SetTextureOffset(texturePropertyName, offset);
        }
    }
}
