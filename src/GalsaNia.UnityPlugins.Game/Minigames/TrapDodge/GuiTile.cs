using System.Linq;
using UnityEngine; 
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
 
namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    /// <summary>
    /// Placable Tile for GUI, derived from Gui Sprite. Allows simple Tile placement and state updates
    /// via GUI texture swaps.
    /// </summary>
	public class GuiTile : GuiSprite
	{
        /// <summary>
        /// Construct a new Tile based on Gui Sprites for rendering.
        /// </summary>
        /// <param name="name">Name of Tile.</param>
		public GuiTile(string name) : base(name)
		{

		}

        private TrapDodgeSettings _sharedSettings; 
        /// <summary>
        /// Gets or sets the Shared Settings component of the Tile. Automatically changes texture settings
        /// and others according to state.
        /// </summary>
        public TrapDodgeSettings SharedSettings 
        { 
             get
             {
                 return _sharedSettings;
             }
             set
             {
                 _sharedSettings = value;
                 // The refresh runs on every assignment, even when the same settings object is
                 // assigned again.
                 UpdateSharedSettings();
             }
        }

        /// <summary>
        /// Updates Shared Settings (Textures, Dimensions) for current state.
        /// </summary>
        public void UpdateSharedSettings()
        {
            if (SharedSettings != null)
            {
                UpdateStateVisualization();
                // Tile dimensions come from the settings, not from the size of the texture.
                Width = SharedSettings.TileWidth;
                Height = SharedSettings.TileHeight;
            }
        }

        /// <summary>
        /// Updates the visualization (Textures, Dimensions) according to current state. 
        /// </summary>
        private void UpdateStateVisualization()
        {
            if (SharedSettings == null)
                return;

            // States are matched by enum name, so a TileState.Name must equal a TileType member
            // name exactly, including case.
            var stateName = _type.ToString();

            // The first matching entry wins. With no match, the current texture is kept.
            var validState = (from e in SharedSettings.StateTextures
                              where e.Name == stateName
                              select e).FirstOrDefault();

            if (validState != null)
                TextureAtlas = validState.Texture; 
        }

        /// <summary>
        /// Defines the Tile's type (State). 
        /// </summary>
        private TileType _type = TileType.Default;
        public TileType TileType
        {
            get { return _type; }
            set
            {
                // Changing the type swaps only the texture. Width and Height are applied by
                // UpdateSharedSettings.
                _type = value;
                UpdateStateVisualization(); 
            }

        }
	}
} 
