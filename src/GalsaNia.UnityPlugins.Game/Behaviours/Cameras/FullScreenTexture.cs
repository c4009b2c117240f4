/*
 * Draws the camera image through a material built from `_shader`, which also gets an overlay
 * texture and a background texture. `SetTexture` must run first, because it creates the material;
 * until then `OnRenderImage` returns at once. It also makes the camera render a depth texture.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    internal class FullScreenTexture : MonoBehaviour
    {
        public Texture _texture = null;
        private Material _material = null;
        public Shader _shader = null;
        public float _intensity = 1.0f;

        public void SetTexture(Texture texture, Texture blurred)
        {
            // A null texture leaves the material and textures from any earlier call in place.
            if(texture == null)
                return;
            _texture = texture;
            _material = new Material(_shader);
            _material.SetTexture("_Overlay", _texture);
            _material.SetTexture("_Background", blurred);

            camera.depthTextureMode = DepthTextureMode.Depth;
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (_material == null)
                return;

            // Intensity is pushed every frame, so changes to the public field show up on the next
            // render.
            _material.SetFloat("_Intensity", _intensity);
            Graphics.Blit(source, destination, _material);
        }
    }
}
