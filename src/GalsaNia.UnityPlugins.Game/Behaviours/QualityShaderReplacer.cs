/*
 * Swaps the shader on this object's renderer to match a quality level. SetQuality maps Low, Medium
 * and High to their shader names, and Ultra reuses the high one. ReplaceShader skips empty names
 * and looks the shader up by name. It writes the shader to the shared material, which changes
 * every renderer using that material, or to this renderer's own material instance.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
[AddComponentMenu("GalsaNia/Quality Shader Replacer")]
class QualityShaderReplacer : MonoBehaviour
{
	public string lowShader = "";
	public string mediumShader = "";
	public string highShader = "";

	public bool changeSharedMaterial = false;

	internal void SetQuality(ApplicationComponents.QualityManager.QualityLevel quality)
	{
		switch (quality)
		{
		case GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel.Low:
			ReplaceShader(lowShader);
			break;
		case GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel.Medium:
			ReplaceShader(mediumShader);
			break;
		case GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel.High:
			ReplaceShader(highShader);
			break;
		case GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel.Ultra:
			ReplaceShader(highShader);
			break;
		default:
			break;
		}

	}

	private void ReplaceShader(string shader)
	{
		if(string.IsNullOrEmpty(shader))
			return;

		if(changeSharedMaterial)
			this.gameObject.renderer.sharedMaterial.shader = Shader.Find(shader);
		else
			this.gameObject.renderer.material.shader = Shader.Find(shader);
	}


}
}
