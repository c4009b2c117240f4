/*
 * Makes a light flicker by scaling the intensity it had at Start by a level built from three
 * octaves of Perlin noise over time, weighted 0.55, 0.30 and 0.15. The level is Socket plus
 * Intensity times the noise, so with the defaults it stays near 0.5 to 0.7. When Flame has a
 * renderer, its tint follows the same level and its texture is stretched vertically by 1/level.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("GalsaNia/Visual/Flicker")]
    class LightFlicker : MonoBehaviour
    {
        public float Speed = 1.0f;
        public float Intensity = 0.2f;
        public float Socket = 0.5f;

        public GameObject Flame = null;
        public GameObject HaloLight = null;

        private float _base = 0.0f;
        private Color _baseColor = Color.white;
        public void Start()
        {
            // Captured once, so later changes to the light's intensity by other code are
            // overwritten each frame.
            _base = gameObject.light.intensity;
            if (Flame != null && Flame.renderer != null)
                _baseColor = Flame.renderer.material.GetColor("_TintColor");

        }
        public void Update()
        {
            float t = Time.time * Speed;
            float flicker = 0.0f;
            flicker += 0.55f * Mathf.PerlinNoise(t, 0);
            flicker += 0.30f * Mathf.PerlinNoise(t * 2.0f, 0);
            flicker += 0.15f * Mathf.PerlinNoise(t * 4.0f, 0);
            float lvl = Socket + Intensity * flicker;
            gameObject.light.intensity = _base * lvl;

            if (Flame != null && Flame.renderer != null)
            {
                Flame.renderer.material.SetColor("_TintColor", new Color(_baseColor.r * lvl, _baseColor.g * lvl, _baseColor.b * lvl));
                // For example, a level of 0.5 gives a vertical texture scale of 2.
                Flame.renderer.material.mainTextureScale = new Vector2(1f, 1f / lvl);
            }
        }
    }
}
