/*
 * Remaps colours through four animation curves (red, green, blue and luminance) baked into a
 * lookup texture, then blits through the colour-correction shader with saturation and exposure
 * values. Init finds the shader, builds the material and allocates the 256x256 texture. It also
 * marks the texture for rebuild, so the first OnRenderImage bakes the curves. Because that pending
 * flag is cleared after the first bake, later curve edits take effect only after UpdateTextures or
 * UpdateParameters is called.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX
{
	internal class ColorCurves : ImageEffectImplementation
	{
	    public float saturation = 1.0f;
	    public float exposureAdjustment = 1.0f;
	
	    public bool updateTextures = true;
	
	    public Shader colorCorrectionCurvesShader = null;
	    
	    private Material ccMaterial;

	    private Texture2D rgbChannelTex;
	    private bool updateTexturesPending = true;
	    public ColorCurves():base(true)
	    {
	        
	    }

	    public override void Init()
	    {
	        base.Init();
	        updateTexturesPending = true;
	        Shader shader = null;
	        shader = FindAndCheckShader("KAFX/ColorCorrectionCurves");
	        if (shader)
	            ccMaterial = CreateMaterial(shader, ccMaterial);

	        if (!rgbChannelTex)
                rgbChannelTex = new Texture2D(256, 256, TextureFormat.ARGB32, false, true);

	        rgbChannelTex.wrapMode = TextureWrapMode.Clamp;
	    }

	    public void UpdateParameters ()
	    {
	        if(redChannel != null && greenChannel != null && blueChannel != null && lumChannel != null)
            {
                // Samples each curve at i = 0, 1/255, 2/255 and so on, and writes the clamped
                // value as grey at column floor(i*255) of row 0 (red), 1 (green), 2 (blue) or 3
                // (luminance). Example: i = 128/255 writes column 128.
                for (float i = 0.0f; i <= 1.0f; i += 1.0f / 255.0f)
                {
                    float lumCurveVal = Mathf.Clamp(lumChannel.Evaluate(i), 0.0f, 1.0f);
                    float redCurveVal = Mathf.Clamp(redChannel.Evaluate(i), 0.0f, 1.0f);
                    float greenCurveVal = Mathf.Clamp(greenChannel.Evaluate(i), 0.0f, 1.0f);
                    float blueCurveVal = Mathf.Clamp(blueChannel.Evaluate(i), 0.0f, 1.0f);

                    rgbChannelTex.SetPixel((int)Mathf.Floor(i * 255.0f), 0, new Color(redCurveVal, redCurveVal, redCurveVal));
                    rgbChannelTex.SetPixel((int)Mathf.Floor(i * 255.0f), 1, new Color(greenCurveVal, greenCurveVal, greenCurveVal));
                    rgbChannelTex.SetPixel((int)Mathf.Floor(i * 255.0f), 2, new Color(blueCurveVal, blueCurveVal, blueCurveVal));
                    rgbChannelTex.SetPixel((int)Mathf.Floor(i * 255.0f), 3, new Color(lumCurveVal, lumCurveVal, lumCurveVal));
                }
                // Apply uploads the pixel edits to the GPU; without it the shader keeps sampling
                // the old texture contents.
                rgbChannelTex.Apply();
            }
            else
            {
                // The texture is left unchanged here, and OnRenderImage still clears its pending
                // flag afterwards.
                Debug.Log("Updating Parameters failed. Channels not yet assigned!");
            }
	    }

        public void UpdateTextures()
        {
            UpdateParameters();
        }

        public override void OnRenderImage(RenderTexture source, RenderTexture destination, QualityManager.QualityLevel quality, Camera cam)
        {
            if (updateTexturesPending)
            {
                UpdateParameters();
                updateTexturesPending = false;
            }

            // Requires Init to have found the shader and created ccMaterial; otherwise ccMaterial
            // is unset.
            ccMaterial.SetTexture("_RgbTex", rgbChannelTex);
            ccMaterial.SetFloat("_Saturation", saturation);
            ccMaterial.SetFloat("_ExposureAdjustment", exposureAdjustment);

            Graphics.Blit(source, destination, ccMaterial);
        }


        public AnimationCurve lumChannel;
        public AnimationCurve redChannel;
        public AnimationCurve greenChannel;
        public AnimationCurve blueChannel;
    }
}
