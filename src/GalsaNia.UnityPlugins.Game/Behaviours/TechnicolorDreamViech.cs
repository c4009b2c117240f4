/*
 * Tints the character's skinned meshes from its asset logic, checked every frame. The owner's
 * logic is fetched once and cached. A "white" property forces a white tint; otherwise the
 * fur_colour_r/g/b values from 0 to 255 become a Color. Materials are rewritten only when the
 * colour or the white flag differs from the last applied values.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class TechnicolorDreamViech : CharacterBehaviour
    {
        private Color color;
        private Color oldColor;
        private bool  ignoreTintBeWhite;
        private bool  oldIgnoreTintBeWhite;
        public void Awake()
        {
           oldIgnoreTintBeWhite = ignoreTintBeWhite;
        }
        private AssetLogic logic;
        public void Update()
        {
            if (Owner == null) return;
            // Fetched on the first frame that has an owner, then reused.
            if (logic == null)
            {
                if (Owner == null)
                    return;
                logic = Owner.Asset.GetLogic();
            }
            if (logic.HasProperty("white"))
            {
                ignoreTintBeWhite = (bool)logic.GetProperty("white");
            }
            if (logic.HasProperty("fur_colour_r") && logic.HasProperty("fur_colour_g") && logic.HasProperty("fur_colour_b"))
            {

                // The casts unbox to float, so the properties must hold boxed floats; e.g. 255
                // gives 1.0 and 128 about 0.502.
                var r = ((float) logic.GetProperty("fur_colour_r")) / 255f;
                var g = ((float) logic.GetProperty("fur_colour_g")) / 255f;
                var b = ((float) logic.GetProperty("fur_colour_b")) / 255f;
                color = new Color(r,g,b);
                if (color != oldColor) Debug.Log("new critter color " + color);
            }

            // Until colour properties appear, color keeps its default, which equals oldColor, so
            // only a change to the white flag triggers a tint.
            if (color != oldColor || ignoreTintBeWhite != oldIgnoreTintBeWhite)
            {
                var col = ignoreTintBeWhite ? Color.white : color;
                foreach (var renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    // Accessing material gives each renderer its own material instance, so the
                    // tint does not touch the shared asset.
                    renderer.material.SetColor("_Tint", col);
                }
                oldColor = color;
                oldIgnoreTintBeWhite = ignoreTintBeWhite;
             
            }
        }

        /// <summary>
        /// Splits hue into six sectors, e.g. hue 0.5 gives sector 3 with f 0, returning (p, value,
        /// value), which is cyan. Hue 1.0 gives sector 6, falls to the last return and yields the
        /// same as hue 0.
        /// </summary>
        Color HSVtoRGB(float hue, float saturation, float value)
        {
            int i = Mathf.FloorToInt(hue * 6);
            float f = hue * 6 - i;
            float p = value * (1 - saturation);
            float q = value * (1 - saturation * f);
            float t = value * (1 - saturation * (1 - f));

            if (i == 1) return new Color(q, value, p);
            if (i == 2) return new Color(p, value, t);
            if (i == 3) return new Color(p, q, value);
            if (i == 4) return new Color(t, p, value);
            if (i == 5) return new Color(value, p, q);


            return new Color(value, t, p);

        }
       
    }
}
