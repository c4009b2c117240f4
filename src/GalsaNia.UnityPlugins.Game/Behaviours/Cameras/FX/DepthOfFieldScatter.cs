/*
 * Renders depth of field with one shader material and tweens its four numeric settings through the
 * base class animation. PlayAnimation saves the current values and the requested ones, and the
 * base class then calls UpdateFxParams with a progress t. FinalizeFxParams applies the target's
 * enabled state and drops both parameter sets. Each frame, OnRenderImage turns the current values
 * into shader parameters, taking the focus distance from the camera target when asked to.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    /// <summary>
    /// Depth of field: blurs by the distance to the focal plane (needs the depth texture, High quality and up).
    /// </summary>
    public class DepthOfFieldScatter : ImageEffectImplementation
    {
        public bool visualizeFocus;
        public bool useCamFocus;
        public float focalLength = 10f;
        public float focalSize = 0.05f;
        public float aperture = 11.5f;
        public float maxBlurSize = 2.0f;

        private Material dofMaterial;
        private DepthOfFieldParameters _oldParameters;
        private DepthOfFieldParameters _targetParameters;

        public DepthOfFieldScatter() : base(true)
        {
            // Marks the effect as needing the camera depth texture.
            this.Requirement.Depth = true;
        }

        public override void Init()
        {
            base.Init();

            // A missing or unsupported shader leaves the material as it was and makes CheckSupport
            // fail.
            Shader shader = FindAndCheckShader("Hidden/Dof/DepthOfFieldHdr");
            if (shader)
                dofMaterial = CreateMaterial(shader, dofMaterial);
        }

        public override bool IsSupported(QualityManager.QualityLevel quality)
        {
            // Below High the effect is never supported, whatever SupportedOverride says.
            if (quality < QualityManager.QualityLevel.High)
                return false;

            return base.IsSupported(quality);
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam)
        {
            float focalDistance = focalLength;
            if (useCamFocus && AbstractGameApplication.Instance != null && AbstractGameApplication.Instance.CameraManager.CurrentAvatar != null)
                focalDistance = Vector3.Dot(AbstractGameApplication.Instance.CameraManager.GetDefaultCameraTarget() - cam.transform.position, cam.transform.forward);

            // Example: a near plane of 0.3, a far plane of 1000.3 and a focal distance of 10 give
            // 9.7 / 1000 = 0.0097.
            float focalDistance01 = (focalDistance - cam.nearClipPlane) / (cam.farClipPlane - cam.nearClipPlane);

            // Focal size is clamped to 0..2 and the aperture is scaled by a tenth, so 11.5 becomes
            // 1.15; the blur size is kept at 0.1 or more.
            dofMaterial.SetVector("_CurveParams", new Vector4(1.0f, Mathf.Clamp(focalSize, 0f, 2f), Mathf.Max(aperture, 0f) / 10.0f, focalDistance01));
            dofMaterial.SetFloat("_BlurSize", Mathf.Max(maxBlurSize, 0.1f));

            // Pass 1 draws the focus visualization and pass 0 draws the normal effect.
            Graphics.Blit(source, destination, dofMaterial, visualizeFocus ? 1 : 0);
        }

        public override void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback)
        {
            base.PlayAnimation(effectParameters, tweenDuration, callback);

            DepthOfFieldParameters parameters = effectParameters as DepthOfFieldParameters;

            if (parameters != null)
            {
                // stays enabled while tweening, the target decides afterwards
                _isEnabled = true;

                _oldParameters = new DepthOfFieldParameters();
                _oldParameters.FocalLength = focalLength;
                _oldParameters.FocalSize = focalSize;
                _oldParameters.Aperture = aperture;
                _oldParameters.MaxBlurSize = maxBlurSize;

                _targetParameters = parameters.Clone();
                // These two switches change at once rather than over the course of the tween.
                visualizeFocus = _targetParameters.Visualize;
                useCamFocus = _targetParameters.UseCamFocus;
            }
        }

        protected override void UpdateFxParams(float t)
        {
            base.UpdateFxParams(t);

            // Parameters of another type start only the base timing, and nothing here changes.
            if (_oldParameters == null || _targetParameters == null)
                return;

            // Example: an aperture going from 11.5 toward 4 at t = 0.5 gives 7.75.
            focalLength = Mathf.Lerp(_oldParameters.FocalLength, _targetParameters.FocalLength, t);
            focalSize = Mathf.Lerp(_oldParameters.FocalSize, _targetParameters.FocalSize, t);
            aperture = Mathf.Lerp(_oldParameters.Aperture, _targetParameters.Aperture, t);
            maxBlurSize = Mathf.Lerp(_oldParameters.MaxBlurSize, _targetParameters.MaxBlurSize, t);
        }

        protected override void FinalizeFxParams()
        {
            if (_targetParameters != null)
                Enabled = _targetParameters.IsEnabled;

            // Clearing both sets makes later updates do nothing until the next PlayAnimation.
            _oldParameters = _targetParameters = null;
        }
    }
}
