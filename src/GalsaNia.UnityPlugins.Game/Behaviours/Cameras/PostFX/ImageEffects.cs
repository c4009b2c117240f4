/*
 * Applies a chain of post-processing effects to the camera image, taking the effect list from an
 * EffectManager. SetComponent stores the manager and registers this component with it, and
 * OnDestroy deregisters it. Each frame OnRenderImage hands the source, the destination and the
 * manager's effects to RenderEffects. RenderEffects runs each enabled effect that is supported at
 * the current quality level, and each effect reads the output of the one before it. With no
 * manager, or with no usable effect, the image is copied through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX
{
    /// <summary>
    ///   Camera extension for applying image effects
    /// </summary>
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("GalsaNia/Camera/ImageEffects")]
    public class ImageEffects : RenderBehaviour, IApplicationComponentBehaviour<EffectManager>
    {
        #region Fields

        EffectManager effectManager;
        /// <summary>
        /// Set only through Quality and passed to every IsSupported and effect render call.
        /// </summary>
        protected QualityManager.QualityLevel qualityLevel;
        #endregion

        #region Properties

        /// <summary>
        ///   Sets quality level
        /// </summary>
        public override QualityManager.QualityLevel Quality
        {
            set
            {
                qualityLevel = value;
                
            }
        }
        #endregion

        #region Unity events

        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (effectManager == null)
            {
                Debug.LogWarning("No effects manager");
                Graphics.Blit(source, destination);
                return;
            }
            var inEffects = effectManager.RetrieveEffects();
            RenderEffects(source, destination, inEffects);
        }
        #endregion

        public void OnDestroy()
        {
            if (effectManager != null)
                effectManager.DeregisterTarget(this);
        }

        protected virtual void RenderEffects(RenderTexture source, RenderTexture destination, IEnumerable<ImageEffectImplementation> effects)
        {
            // Counting first lets the case with no usable effect skip allocating any temporary
            // texture.
            int num = (from fx in effects
                       where fx.Enabled && fx.IsSupported(qualityLevel)
                       select fx).Count();
            if (num == 0)
            {
                Graphics.Blit(source, destination);
                return;
            }
            
            // Holds the current image of the chain and matches the source's size, depth and
            // format.
            var temporary = RenderTexture.GetTemporary(source.width, source.height, source.depth, source.format);
            Graphics.Blit(source, temporary);
            foreach (var fx_2 in effects)
            {
                if (!fx_2.Enabled)
                {
                    continue;
                }
                // Runs for every enabled effect, even one the quality level then rules out.
                fx_2.UpdateAnimation();
                bool value = fx_2.IsSupported(qualityLevel);
                if (value)
                {
                    var temporary2 = RenderTexture.GetTemporary(source.width, source.height, source.depth, source.format);
                    fx_2.OnRenderImage(temporary, temporary2, qualityLevel, camera);
                    // Swap so the new output becomes the next input, then release the old input.
                    // With two effects A and B: A renders T0 to T1 and T0 is freed, then B renders
                    // T1 to T2 and T1 is freed, leaving T2.
                    RenderTexture temporary3 = temporary;
                    temporary = temporary2; 
                    RenderTexture.ReleaseTemporary(temporary3);
                }
            }
            // The last output is copied to the destination and then released.
            Graphics.Blit(temporary, destination);
            RenderTexture.ReleaseTemporary(temporary);
        }

        public void SetComponent(EffectManager component)
        {
            effectManager = component;
            // Registration needs the manager assigned first, because OnDestroy deregisters through
            // the same field.
            effectManager.RegisterTarget(this);
        }

        /// <summary>
        /// The base version accepts any effect collection, and subclasses may override it.
        /// </summary>
        internal virtual bool IsInterestedInEffects(IEnumerable<ImageEffectImplementation> valueCollection)
        {
            return true;
        }




    }
}
