/*
 * Holds a set of fog values that can be captured from RenderSettings and written back to them, so
 * a shot can swap in its own fog and the scene's fog can be restored later. CopyCurrent snapshots
 * the global fog into a new component, and Apply pushes a component's six fields into
 * RenderSettings, which the whole scene shares.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides
{
    /// <summary>
    /// Fog settings a shot uses instead of the scene's render settings.
    /// </summary>
    [AddComponentMenu("GalsaNia/Camera/Fog Override")]
    public class FogOverride : MonoBehaviour, IOverrideProvider<FogOverride>
    {
        public bool fog = false;
        public FogMode fogMode = FogMode.ExponentialSquared;
        public Color fogColor = Color.grey;
        public float fogDensity = 0.01f;
        public float fogStartDistance = 0f;
        public float fogEndDistance = 300f;

        /// <summary>
        /// Returns the component itself, so it serves as its own override value.
        /// </summary>
        public FogOverride GetOverride()
        {
            return this;
        }

        /// <summary>
        /// Copies the scene's current fog settings; the copy lives as long as the scene.
        /// </summary>
        public static FogOverride CopyCurrent()
        {
            // Each call creates another GameObject that carries the snapshot.
            FogOverride copy = new GameObject("SceneFogSettings").AddComponent<FogOverride>();
            copy.fog = RenderSettings.fog;
            copy.fogMode = RenderSettings.fogMode;
            copy.fogColor = RenderSettings.fogColor;
            copy.fogDensity = RenderSettings.fogDensity;
            copy.fogStartDistance = RenderSettings.fogStartDistance;
            copy.fogEndDistance = RenderSettings.fogEndDistance;
            return copy;
        }

        /// <summary>
        /// Writes all six fields, so fields left at their defaults also overwrite the scene's
        /// values; with fog false the other values are still stored.
        /// </summary>
        public void Apply()
        {
            RenderSettings.fog = fog;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogDensity = fogDensity;
            RenderSettings.fogStartDistance = fogStartDistance;
            RenderSettings.fogEndDistance = fogEndDistance;
        }
    }
}
