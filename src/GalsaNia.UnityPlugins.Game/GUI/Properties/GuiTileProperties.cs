/*
 * Tile properties add nothing to sprite properties; the constructor only calls the base one.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI.Properties
{
    class GuiTileProperties : GalsaNia.UnityPlugins.Game.GUI.Properties.GuiSpriteProperties
    {
        public GuiTileProperties()
            : base()
        {
        }
    }
}
