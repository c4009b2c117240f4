using System; 
using System.Collections.Generic; 
using UnityEngine; 
 
namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    /// <summary>
    /// Describes a TrapDodge Settings object. Holds visual figures as well as dimensions,
    /// list of attributes for each tileState.
    /// </summary>
	public class TrapDodgeSettings : ScriptableObject
	{
        /// <summary>
        /// Defines information associated with a tile state. Available textures and descriptive name as
        /// well as name.
        /// </summary>
        [System.Serializable]
        public class TileState
        {
            public Texture Texture;
            /// <summary>
            /// GuiTile compares this name with TileType member names. "Default" matches
            /// TileType.Default.
            /// </summary>
            public string Name = "Default";
        }

        public List<TileState> StateTextures = new List<TileState>();

        /// <summary>
        /// GuiTile copies these values into its Width and Height.
        /// </summary>
        public int TileHeight = 110;
        public int TileWidth = 110;

        public int OffsetX = 0;
        public int OffsetY = 0;
	}
} 
