/*
 * Renders one screenshot from the attached camera into CameraManager's shared screenshot texture.
 * When blur is set and supported, it renders a second copy into the blur texture and blurs that
 * copy in place. Everything happens in the first LateUpdate. After rendering it calls the
 * OnScreenShot callback and raises ScreenshotReady, then Destroy(this) removes the component, so
 * adding it to a camera produces one shot.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    public class ScreenShot : MonoBehaviour
    {
        //userSettings
        public bool blur = false;
        public int blurIterations = 3;
        public float blurSpread = 0.6f;        // blur spread for each iteration - larger value means more blur

        public System.Action<RenderTexture> OnScreenShot = null;
        public EventUtil<System.EventHandler> ScreenshotReady = new EventUtil<System.EventHandler>();

        /// <summary>
        /// Shared by every ScreenShot instance and created lazily by the Material getter, so the
        /// shader lookup runs only while no material exists yet.
        /// </summary>
        static Material _material = null;
        protected Material Material
        {
            get
            {
                if (_material == null)
                {
                    _material = new Material(Shader.Find("Hidden/BlurEffectConeTap"));
                }
                return _material;
            }
        }

        public void FourTapCone(RenderTexture source, RenderTexture dest, int iteration)
        {
            // The places of the 4 taps is cone shaped - controlled by blurSpread
            float off = 0.5f + iteration * blurSpread;
            // Each pass pushes the four taps further out: with blurSpread 0.6, iteration 0 samples
            // at ±0.5 and iteration 2 at ±1.7.
            Graphics.BlitMultiTap(source, dest, Material,
                new Vector2(-off, -off),
                new Vector2(-off, off),
                new Vector2(off, off),
                new Vector2(off, -off)
            );
        }
        private void DownSample4x(RenderTexture source, RenderTexture dest)
        {
            // Fixed ±1 tap offsets average four neighbouring samples while blitting into the
            // quarter-size target.
            float off = 1.0f;
            Graphics.BlitMultiTap(source, dest, Material,
                new Vector2(-off, -off),
                new Vector2(-off, off),
                new Vector2(off, off),
                new Vector2(off, -off)
            );
        }

        void LateUpdate()
        {
            Debug.Log(gameObject.name + " making a screenshot!");

            // The plain render always happens first, even when blur is requested.
            camera.targetTexture = CameraManager.ScreenShotTexture;
            RenderTexture.active = CameraManager.ScreenShotTexture;
            camera.Render();

            if (blur
                && SystemInfo.supportsImageEffects
                && Material.shader.isSupported)
            {
                camera.targetTexture = CameraManager.ScreenShotBlurTexture;
                RenderTexture.active = CameraManager.ScreenShotBlurTexture;
                camera.Render();

                // draw blur
                var tex = CameraManager.ScreenShotBlurTexture;
                // Both work buffers are a quarter of the blur texture's width and height, so
                // 1024x768 becomes 256x192. They are released at the end of this block.
                RenderTexture rt = RenderTexture.GetTemporary(tex.width / 4, tex.height / 4, 0);
                RenderTexture rt2 = RenderTexture.GetTemporary(tex.width / 4, tex.height / 4, 0);
                rt.name = "tmp-screenshot_buffer_1";
                rt2.name = "tmp-screenshot_buffer_2";

                DownSample4x(tex, rt);

                // Passes ping-pong between rt and rt2, and oddEven says which buffer is the
                // source. With 3 iterations the passes run rt→rt2, rt2→rt, rt→rt2, leaving oddEven
                // false, so rt2 is copied back. With 0 iterations oddEven stays true and the
                // downsampled rt is copied back.
                bool oddEven = true;
                for (int i = 0; i < blurIterations; i++)
                {
                    if (oddEven)
                        FourTapCone(rt, rt2, i);
                    else
                        FourTapCone(rt2, rt, i);

                    oddEven = !oddEven;
                }

                if (oddEven)
                    Graphics.Blit(rt, tex);
                else
                    Graphics.Blit(rt2, tex);

                RenderTexture.ReleaseTemporary(rt);
                RenderTexture.ReleaseTemporary(rt2);
            }

            //restore
            camera.targetTexture = null;
            RenderTexture.active = null;

            if(OnScreenShot != null)
                OnScreenShot(blur ? ApplicationComponents.CameraManager.ScreenShotBlurTexture : ApplicationComponents.CameraManager.ScreenShotTexture);

            // throw ready Event!
            ScreenshotReady.Invoke(this, System.EventArgs.Empty);

            // Listeners must take what they need from the CameraManager textures; this component
            // never releases them and is gone after this frame.
            Destroy(this);
        }
    }
}
