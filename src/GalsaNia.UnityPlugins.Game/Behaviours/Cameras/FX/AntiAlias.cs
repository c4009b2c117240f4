/*
 * Applies an FXAA post-process to a camera image: Init picks a shader by platform and builds
 * materialFXAA from it, and OnRenderImage then blits the source through that material.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    using UnityEngine;

    internal class AntiAlias : ImageEffectImplementation
    {
        public Material materialFXAA;

        public AntiAlias() : base(false)
        {
            this.Requirement.Depth = true;
        }

        public override void Init()
        {
            base.Init();

            Shader shader = null;

            if (IsStandalonePc())
            {
                // If both platform checks passed, the console shader would replace this one; on
                // other platforms no shader is found and materialFXAA keeps its earlier value.
                shader = this.FindAndCheckShader("KA Effects/FXAA Preset A");
            }
            if (IsConsole())
            {
                shader = this.FindAndCheckShader("KA Effects/FXAA III (Console)");
            }

            if (shader)
                this.materialFXAA = this.CreateMaterial(shader, this.materialFXAA);
        }

        public override bool IsSupported(QualityManager.QualityLevel quality)
        {
            // Support ignores the quality level and depends only on the override setting.
            return this.SupportedOverride == EffectSupportedOverride.Supported;
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam)
        {
            // Anisotropic filtering is raised to 4 only for the blit and then set to 0, not
            // restored to its former value.
            source.anisoLevel = 4;
            Graphics.Blit(source, destination, this.materialFXAA);
            source.anisoLevel = 0;
        }

        /// <inheritdoc />
        public override void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback)
        {
            base.PlayAnimation(effectParameters, tweenDuration, callback);

            this._isEnabled = true;
        }
    }
}
