using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
/// <summary>
/// Modify the Intensity of an Light Component using PerlinNoise.
/// </summary>
[RequireComponent( typeof (Light) )]
public class SimpleLightFlicker : MonoBehaviour
{
	/// <summary>
	/// The minimum intensity.
	/// </summary>
	public float minIntensity = 0.90f;
	
	/// <summary>
	/// The maximum intensity.
	/// </summary>
	public float maxIntensity = 1.10f;

	/// <summary>
	/// The flicker speed.
	/// </summary>
	public float flickerSpeed = 1f;
	
	/// <summary>
	/// Updates the *Unity Light Component* intensity using PerlinNoise.
	/// For more information you may check the <a href="http://docs.unity3d.com/ScriptReference/Mathf.PerlinNoise.html">documentation</a>
	/// for *PerlinNoise*
	/// </summary>
	public void Update()
	{
		light.intensity = Mathf.PerlinNoise (0, Time.time * flickerSpeed) * (maxIntensity - minIntensity) + minIntensity;
	}

}
}
