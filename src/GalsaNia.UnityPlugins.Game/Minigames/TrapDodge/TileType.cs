/*
 * Tile kinds for the trap dodge board; Default is 0, and combined entries describe a boulder or
 * golem on another tile.
 */
namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    public enum TileType
    {
        Default = 0,
        SpikesDown,
        SpikesArmed,
        SpikesUp,
        Pit,
        FilledPit,
        Brittle,
        Block,
        Boulder,
        Exit,
        Treasure,
        BoulderOnFilledPit,
        Golem,
        GolemOnBrittle,
        GolemOnFilledPit
    }
}
