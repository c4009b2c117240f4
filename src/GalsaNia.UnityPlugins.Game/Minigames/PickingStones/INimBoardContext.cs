using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
    /// <summary>
    /// Context for picking stones minigame.
    /// </summary>
    public interface INimBoardContext
    {
		/// <summary>
		/// Is marble currently pickable?
		/// </summary>
		/// <param name="marble">A marble to check.</param>
		/// <returns>True if marble is pickable.</returns>
		bool IsPickable(GuiMarble marble);
    }
}
