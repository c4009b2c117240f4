/*
 * Keeps a trap dodge room as a width × height grid of TileType values indexed [x, y], plus the
 * avatar position. FromString builds it from text, and the indexers read and write single tiles.
 * Clone gives an independent tile grid, so a move can be tried on a copy. The position queries
 * scan the whole grid on each call.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
    /// <summary>
    /// The state of a trap dodge room: the tiles (boulders and golems included) and the avatar's field.
    /// </summary>
    public class RoomState
    {
        private TileType[,] _tiles;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Position AvatarPosition { get; set; }

        public RoomState(int width, int height)
        {
            Width = width;
            Height = height;
            _tiles = new TileType[width, height];
        }

        /// <summary>
        /// There is no bounds check: an index outside Width × Height throws
        /// IndexOutOfRangeException, so test with Contains first.
        /// </summary>
        public TileType this[int x, int y]
        {
            get { return _tiles[x, y]; }
            set { _tiles[x, y] = value; }
        }

        public TileType this[Position pos]
        {
            get { return _tiles[pos.X, pos.Y]; }
            set { _tiles[pos.X, pos.Y] = value; }
        }

        public IEnumerable<Position> BoulderPositions
        {
            // Boulders standing on filled pits count as boulders too.
            get { return FindTiles(TileType.Boulder, TileType.BoulderOnFilledPit); }
        }

        public IEnumerable<Position> GolemPositions
        {
            get { return FindTiles(TileType.Golem, TileType.GolemOnBrittle, TileType.GolemOnFilledPit); }
        }

        public bool Contains(Position pos)
        {
            return pos.X >= 0 && pos.Y >= 0 && pos.X < Width && pos.Y < Height;
        }

        private List<Position> FindTiles(params TileType[] types)
        {
            // Builds a new list per call, ordered row by row, so (1, 0) comes before (0, 1).
            List<Position> result = new List<Position>();
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    if (Array.IndexOf(types, _tiles[x, y]) >= 0)
                        result.Add(new Position(x, y));
                }
            }
            return result;
        }

        public RoomState Clone()
        {
            RoomState clone = new RoomState(Width, Height);
            // Array.Clone copies the enum values, so the grid is independent; the avatar's
            // Position instance is shared, and it cannot be changed from outside Position.
            clone._tiles = (TileType[,])_tiles.Clone();
            clone.AvatarPosition = AvatarPosition;
            return clone;
        }

        /// <summary>
        /// Reads a room: "width height", "avatarX avatarY", then one line per row with the tile types as hex digits.
        /// </summary>
        public static RoomState FromString(string level)
        {
            List<string[]> lines = new List<string[]>();
            foreach (string line in level.Split('\n'))
            {
                // Trimming also removes a trailing \r, and blank lines are dropped, so the
                // dimension line is the first non-empty one.
                string[] values = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length > 0)
                    lines.Add(values);
            }

            RoomState state = new RoomState(int.Parse(lines[0][0]), int.Parse(lines[0][1]));
            state.AvatarPosition = new Position(int.Parse(lines[1][0]), int.Parse(lines[1][1]));
            for (int y = 0; y < state.Height; y++)
            {
                for (int x = 0; x < state.Width; x++)
                    state[x, y] = (TileType)Convert.ToInt32(lines[y + 2][x], 16);
            }
            return state;
        }
    }
}
