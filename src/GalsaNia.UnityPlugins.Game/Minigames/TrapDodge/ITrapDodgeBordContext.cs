namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    /// <summary>
    /// Context for trap dodge minigame.
    /// </summary>
    public interface ITrapDodgeBordContext
    {
		/// <summary>
		/// Search for bord position by xy coordinates.
		/// </summary>
		/// <param name="x">X coordinates.</param>
		/// <param name="y">Y coordinates.</param>
		/// <returns>Board position to used xy coordinates.</returns>
		Position FieldToBoardPosition(int x, int y);
    }
}
