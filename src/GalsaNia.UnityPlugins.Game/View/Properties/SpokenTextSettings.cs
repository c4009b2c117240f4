/*
 * Unity ScriptableObject holding a spoken-text font size and offset, defaulting to 24 and 0.3.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View.Properties
{
    public class SpokenTextSettings : ScriptableObject
    {
        public int FontSize = 24;
        public float Offset = 0.3f;
    }
}
