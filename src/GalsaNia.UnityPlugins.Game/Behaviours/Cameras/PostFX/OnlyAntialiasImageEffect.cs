/*
 * Renders only the anti-aliasing pass from the shared image effect list: RenderEffects draws
 * source into destination through each enabled AntiAlias effect supported at the current quality
 * level, and IsInterestedInEffects returns true only if such an effect exists.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX
{
	/// <summary>
	/// Post Fx -- only uses AntiAlias.
	/// </summary>
	public class OnlyAntialiasImageEffect : ImageEffects
	{
		protected override void RenderEffects(RenderTexture source, RenderTexture destination, IEnumerable<ImageEffectImplementation> effects)
		{
			foreach (ImageEffectImplementation effect in effects)
			{
				// The exact type comparison skips subclasses of AntiAlias as well as every other
				// effect.
				if (effect.Enabled && effect.IsSupported(qualityLevel) && effect.GetType() == typeof(AntiAlias))
				{
					effect.OnRenderImage(source, destination, qualityLevel, camera);
				}
			}
		}

		internal override bool IsInterestedInEffects(IEnumerable<ImageEffectImplementation> effects)
		{
			foreach (ImageEffectImplementation effect in effects)
			{
				if (effect.Enabled && effect.IsSupported(qualityLevel) && effect.GetType() == typeof(AntiAlias))
				{
					return true;
				}
			}
			return false;
		}
	}

}
