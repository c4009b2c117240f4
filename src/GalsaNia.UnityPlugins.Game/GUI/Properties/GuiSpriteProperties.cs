/*
 * Carries sprite settings between these properties and the GuiSprite target, on top of the
 * drawable properties. In both directions the base step runs first, then source region, texture
 * and saturation are copied, with Texture mapped to the sprite's TextureAtlas.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class GuiSpriteProperties : GalsaNia.UnityPlugins.Game.GUI.Properties.DrawableProperties
    {
        /// <summary>
        /// Null when Target is not a GuiSprite.
        /// </summary>
        public GuiSprite Sprite { get { return Target as GuiSprite; } }

        public Rect SourceRegion = new Rect(0, 0, 1, 1);
        public Texture Texture = null;
        public float Saturation = 1f;

        protected override void OnPush()
        {
            base.OnPush();

            Sprite.SourceRegion = SourceRegion;
            Sprite.TextureAtlas = Texture;
            Sprite.Saturation = Saturation;
        }

        protected override void OnPull()
        {
            base.OnPull();

            SourceRegion = Sprite.SourceRegion;
            Texture = Sprite.TextureAtlas;
            Saturation = Sprite.Saturation;
        }
    }
}
