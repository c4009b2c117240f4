namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A target position of an avatar movement (screen coordinates of the current shot).
    /// </summary>
    public struct MovePosition
    {
        public float X;
        public float Y;

        /// <summary>
        /// Both coordinates are stored as given, with no clamping to the shot's bounds.
        /// </summary>
        public MovePosition(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
