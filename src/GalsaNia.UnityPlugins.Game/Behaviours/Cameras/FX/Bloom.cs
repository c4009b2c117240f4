using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
  /// <summary>
  /// Blurs a quarter-resolution copy of the source, then blends it back over the source into the
  /// destination.
  /// </summary>
  internal class Bloom : ImageEffectImplementation
  {
    private enum Passes
    {
      OneTap = 0, // OneTab gaussian => blur sample is 1x1 Pixel
      MultiTap = 1 // MultiTab gaussian => blur sample is 3x3 Pixel
    }

    private Material materialBloom = null;
    private Material materialBloomAdd = null;

    public Color filter;
    public float kernelSize;
    public float intensity;

    public bool debug;

    public Bloom() : base(true)
    {
      
    }

    public override void Init()
    {
      base.Init();

      // Init overwrites any kernelSize and intensity set before it.
      kernelSize = 2.0f;
      intensity = 10.0f;

      var shader = FindAndCheckShader("KAFX/Bloom");
      if (shader)
        materialBloom = CreateMaterial(shader, materialBloom);

      shader = FindAndCheckShader("KAFX/BloomAdd");
      if (shader)
        materialBloomAdd = CreateMaterial(shader, materialBloomAdd);
    }

    public override void OnRenderImage(RenderTexture source, RenderTexture destination, GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel quality, Camera cam)
    {
      materialBloom.SetColor("_Filter", filter);
      materialBloom.SetFloat("_KernelSize", kernelSize);

      // Quarter size: 1920x1080 gives 480x270. It is released only after the second Blit has read
      // it.
      var render = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0, RenderTextureFormat.Default);
      render.name = "bloom quarterRez";
      
      // A kernel of zero or less selects the one-tap pass, and both blits use the same pass index.
      Passes p = (kernelSize > 0.0f)? Passes.MultiTap : Passes.OneTap;

      Graphics.Blit(source, render, materialBloom, (int)p);

      // the subtracted part is designed to make the colors more vivid and not to dilute them because the magnitude of the blur should be beneath 1
      // .a is exponent of color sliders
      var grayscale = filter.grayscale; // makes the colors darker when they are more vivid (most color perceiving humans are more tuned to green)

      // Example: grayscale 0.5 and alpha 0.5 give Pow(0.25, 1) = 0.25, so the default intensity of
      // 10 becomes 40.
      var strength = intensity / Mathf.Pow((1.0f - grayscale) * 0.5f, filter.a * 2.0f);

      materialBloomAdd.SetColor("_ScreenScale", debug ? Color.black : Color.white);
      materialBloomAdd.SetTexture("_ColorBuffer", source);

      materialBloomAdd.SetFloat("_Intensity", strength);
      materialBloomAdd.SetFloat("_Exponent", filter.a * 2.0f);
      materialBloomAdd.SetFloat("_KernelSize", kernelSize * 0.5f);

      Graphics.Blit(render, destination, materialBloomAdd, (int)p);

      RenderTexture.ReleaseTemporary(render);
    }

    public override void PlayAnimation(object effectParameters, float tweenDuration, AnimationFinishedCallback callback)
    {
      base.PlayAnimation(effectParameters, tweenDuration, callback);

      // quick hack for the bloom effect 
      // (effect is initially disabled and must be enabled here => otherwise there is no effect)
      _isEnabled = true; 
    }
  }
}
