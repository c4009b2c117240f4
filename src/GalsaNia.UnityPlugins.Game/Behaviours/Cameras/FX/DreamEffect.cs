/*
 * Full-screen distortion pass that blits the camera image through a shader material, sampling a
 * distortion texture scaled by two tunable factors. PlayAnimation records the current factors as
 * the start and the requested ones as the target. The base class then drives UpdateFxParams with a
 * blend value and finally calls FinalizeFxParams, which snaps to the target through Clear. When a
 * tween ends with zero distortion, the effect switches itself off.
 */
using UnityEngine;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

#pragma warning disable 1591

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    public class DreamEffect : ImageEffectImplementation
    {
        public Texture2D distortion;
        public float distortionFactor;
        public float falloffFactor;
        /// <summary>
        /// Created lazily on the first render and held statically, so every DreamEffect instance
        /// shares one material and sets its properties again before each blit.
        /// </summary>
        private static Material dreamMaterial = null;
        /// <summary>
        /// Start and target of the running tween. Both are null when no tween is pending, which is
        /// the case Clear tests for.
        /// </summary>
        private DreamFXParameters _oldParameters;
        private DreamFXParameters _targetParameters;

        public DreamEffect() : base(true)
        {
            distortionFactor = 0.0f;
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera camera)
        {
            if (!dreamMaterial)
            {
                dreamMaterial = new Material(Shader.Find("Hidden/KA/DreamEffect"));
            }

            dreamMaterial.SetTexture("_MainTex", source);

            dreamMaterial.SetTexture("_Distortion", distortion);

            // Inspector-scale values are shrunk for the shader: a distortionFactor of 5 reaches
            // the shader as 0.005, and a falloffFactor of 50 reaches it as 0.5.
            dreamMaterial.SetFloat("_DistortionFactor", distortionFactor / 1000.0f);

            dreamMaterial.SetFloat("_FalloffFactor", falloffFactor / 100.0f);

            Graphics.Blit(source, destination, dreamMaterial);
        }

        public override bool IsSupported(QualityManager.QualityLevel quality)
        {
            if (quality == QualityManager.QualityLevel.Low)
                return false;

            return base.IsSupported(quality);
        }

        protected override void UpdateFxParams(float t)
        {
            base.UpdateFxParams(t);

            // Mathf.Lerp clamps t to 0..1, so values outside that range hold the start or the
            // target.
            distortionFactor = Mathf.Lerp(_oldParameters.Distortion, _targetParameters.Distortion, t);
            falloffFactor = Mathf.Lerp(_oldParameters.Falloff, _targetParameters.Falloff, t);
        }

        protected override void FinalizeFxParams()
        {
            Clear();
        }

        public override void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback)
        {
            base.PlayAnimation(effectParameters, tweenDuration, callback);

            // Finishes any tween still running, so the start values recorded below are the last
            // target rather than a mid-blend value.
            Clear();

            DreamFXParameters parameters = effectParameters as DreamFXParameters;

            if (parameters != null)
            {
                _isEnabled = true;

                DreamEffectTexture textureSelected = parameters.Texture;

                // Only WAVES loads a texture; any other choice keeps whatever distortion texture
                // is already assigned.
                if (textureSelected == DreamEffectTexture.WAVES)
                    distortion = Resources.Load<Texture2D>("Textures/normal_waves");
                
                _oldParameters = new DreamFXParameters();
                _oldParameters.Distortion = distortionFactor;
                _oldParameters.Falloff = falloffFactor;

                _targetParameters = new DreamFXParameters();
                _targetParameters.Distortion = parameters.Distortion;
                _targetParameters.Falloff = parameters.Falloff; 
            }
        }

        public void Clear()
        {
            if (_oldParameters != null && _targetParameters != null)
            {
                distortionFactor = _targetParameters.Distortion;
                falloffFactor = _targetParameters.Falloff;

                _oldParameters = _targetParameters = null;

                if (distortionFactor == 0.0f)
                    Enabled = false;
            }
        }
    }
}
