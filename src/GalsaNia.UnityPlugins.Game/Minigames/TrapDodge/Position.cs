/*
 * Board coordinate that cannot be changed from outside, with value equality, so equal positions
 * work as dictionary and set keys.
 */
namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    /// <summary>
    /// A field of the trap dodge board (X = column, Y = row).
    /// </summary>
    public class Position
    {
        public int X { get; private set; }
        public int Y { get; private set; }

        public Position(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override bool Equals(object obj)
        {
            Position other = obj as Position;
            return other != null && other.X == X && other.Y == Y;
        }

        public override int GetHashCode()
        {
            // Computes (X * 397) XOR Y: (1, 2) gives 397 ^ 2 = 399.
            return X * 397 ^ Y;
        }

        public override string ToString()
        {
            // Uses the same "x y" form as the avatar line of RoomState.FromString.
            return X + " " + Y;
        }
    }
}
