/*
 * Gives each image effect an enabled flag, two support checks and a simple timed tween.
 * CheckSupport asks whether the device and the effect's shaders can render at all, while
 * IsSupported applies the quality level and SupportedOverride. PlayAnimation records the start
 * time and the callback. UpdateAnimation must then be called every frame: it computes the
 * progress, hands it to UpdateFxParams and, on completion, calls FinalizeFxParams and then the
 * callback.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    /// <summary>
    /// Base of the image effects the EffectManager holds and the ImageEffects camera behaviours render.
    /// </summary>
    public abstract class ImageEffectImplementation
    {
        /// <summary>
        /// Protected so subclasses can force the effect on during a tween without going through
        /// Enabled.
        /// </summary>
        protected bool _isEnabled = false;

        private bool _supportedByDefault;
        /// <summary>
        /// Set to false by FindAndCheckShader when any shader fails; Init resets it before a
        /// subclass checks its shaders again.
        /// </summary>
        private bool _shadersSupported = true;

        private float _tweenDuration;
        private float _tweenStart;
        private bool _isAnimating = false;
        private AnimationFinishedCallback _callback;

        /// <summary>
        /// Settings a subclass fills in its constructor, such as needing the depth texture.
        /// </summary>
        public ImageEffectRequirement Requirement { get; private set; }

        public EffectSupportedOverride SupportedOverride { get; set; }

        public bool Enabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        protected ImageEffectImplementation(bool supportedByDefault)
        {
            _supportedByDefault = supportedByDefault;
            Requirement = new ImageEffectRequirement();
            SupportedOverride = EffectSupportedOverride.Default;
        }

        public virtual void Init()
        {
            _shadersSupported = true;
        }

        /// <summary>
        /// Checks whether the device can render the effect at all.
        /// </summary>
        public bool CheckSupport()
        {
            return _shadersSupported && SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures;
        }

        public virtual bool IsSupported(QualityManager.QualityLevel quality)
        {
            // An explicit override wins; with Default, the choice made in the constructor applies.
            switch (SupportedOverride)
            {
                case EffectSupportedOverride.Supported:
                    return true;
                case EffectSupportedOverride.NotSupported:
                    return false;
                default:
                    return _supportedByDefault;
            }
        }

        public abstract void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam);

        /// <summary>
        /// Starts tweening the effect parameters over tweenDuration; callback is invoked when done.
        /// </summary>
        public virtual void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback)
        {
            // A new call replaces any running tween along with its callback, and that earlier
            // callback is then never called.
            _tweenDuration = tweenDuration;
            _tweenStart = Time.time;
            _callback = callback;
            _isAnimating = true;
        }

        public void UpdateAnimation()
        {
            if (!_isAnimating)
                return;

            // Example: a 2 s tween that is 0.5 s in gives t = 0.25. A duration of zero or less
            // gives t = 1, so the tween finishes on the first update.
            float t = _tweenDuration > 0 ? Mathf.Clamp01((Time.time - _tweenStart) / _tweenDuration) : 1f;
            UpdateFxParams(t);

            if (t >= 1f)
            {
                _isAnimating = false;
                FinalizeFxParams();

                // The callback is cleared before it runs, so a callback that starts another tween
                // keeps that tween's new callback.
                AnimationFinishedCallback callback = _callback;
                _callback = null;
                if (callback != null)
                    callback();
            }
        }

        protected virtual void UpdateFxParams(float t)
        {
        }

        protected virtual void FinalizeFxParams()
        {
        }

        protected Shader FindAndCheckShader(string name)
        {
            Shader shader = Shader.Find(name);
            // A missing or unsupported shader also marks the effect as failing CheckSupport.
            if (shader == null || !shader.isSupported)
            {
                Debug.LogWarning(string.Format("{0}: shader '{1}' is not supported", GetType().Name, name));
                _shadersSupported = false;
                return null;
            }
            return shader;
        }

        protected Material CreateMaterial(Shader shader, Material material)
        {
            // Reuses the given material when it already uses this shader, so repeated Init calls
            // do not create new materials.
            if (material != null && material.shader == shader)
                return material;

            return new Material(shader);
        }

        protected static bool IsConsole()
        {
            // True only for the PS3 and XBOX360 platform values.
            return UnityEngine.Application.platform == RuntimePlatform.PS3 || UnityEngine.Application.platform == RuntimePlatform.XBOX360;
        }

        protected static bool IsStandalonePc()
        {
            // Windows and OSX players and editors, and the Linux player, return true; every other
            // platform returns false.
            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxPlayer:
                    return true;
                default:
                    return false;
            }
        }
    }
}
