/*
 * Asset holding the marble display settings for the picking-stones minigame: a list of named
 * textures, one per state, and the marble width and height, both defaulting to 110.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
    public class PickingStonesSettings : ScriptableObject
    {
        [System.Serializable]
        public class MarbleState
        {
            public Texture Texture;
            public string Name = "Default";
        }

        public List<MarbleState> StateTextures = new List<MarbleState>();

        public int MarbleHeight = 110;
        public int MarbleWidth = 110;
    }
}
