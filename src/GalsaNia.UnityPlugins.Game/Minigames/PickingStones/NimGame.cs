using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
    /// <summary>
    /// https://en.wikipedia.org/wiki/Nim
    /// Unfortunatly there's no simple algorithm if first or second player wins:
    /// https://en.wikipedia.org/wiki/Sprague%E2%80%93Grundy_theorem#Examples
    /// 
    /// Because stonemower starts, the original algorithm is wrong.
    /// </summary>
    internal class NimGame
    {
        /// <summary>
        /// Stone counts per row. NewGame fills them with odd numbers: 3 rows give 1, 3, 5.
        /// </summary>
        public List<int> _rows;
        public int RowCount { get { return _rows != null ? _rows.Count : 0; } }

        public int TurnCount { get { return _turns; } }

        /// <summary>
        /// -1 means no row has been chosen this turn. After the first Take, only that row may be
        /// taken from until EndTurn.
        /// </summary>
        private int _currentRow = -1;
        private int _turns = 0;

        internal bool CanTake(int row, int count)
        {
            // count must be positive and no larger than the row. An out-of-range row throws from
            // the list indexer.
            return (_currentRow == -1 || _currentRow == row) &&
                (count > 0) &&
                (!(_rows[row] < count));
        }

        internal bool Take(int row, int count)
        {
            if (CanTake(row, count))
            {
                _currentRow = row;
                _rows[row] -= count;
                return true;
            }
            else
                return false;
        }

        internal int GetRow(int p)
        {
            return _rows[p];
        }

        internal void NewGame(int numRows)
        {
            _turns = 0;
            _rows = new List<int>(numRows);
            for (int i = 0; i < numRows; i++)
                _rows.Add(i * 2 + 1);
        }

        /// <summary>
        /// Game is won by the player that took the last stone.
        /// </summary>
        internal bool IsEmpty()
        {
            return _rows.Sum() == 0;
        }

        /// <summary>
        /// Returns false and leaves the turn count unchanged if nothing was taken.
        /// </summary>
        internal bool EndTurn()
        {
            if (_currentRow >= 0)
            {
                _currentRow = -1;
                _turns++;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Originally winning if the nimSum isn't 0 and only one row with stones left.
        /// But the stonemower is the first player, which means the second player can always
        /// win assuming all algorithms are correct, modifying the algorithm to force the first 
        /// player to have a winning position if possible. If the game is lost, he will lose with his next move.
        /// </summary>
        internal void PlayAiTurn()
        {
            var rows = new List<int>(_rows);

            // XOR of all rows, e.g. 1^3^5 = 7.
            int nimSum = CalculateNimSum(_rows);

            if (nimSum > 0)
            {
                // Picks a row value, not an index. With rows 1, 3, 5 and sum 7, only 5^7 = 2 is
                // smaller, so 5 is reduced to 2.
                int index = _rows.Where(n => (n ^ nimSum) < n).First();
                ReduceTo(index, index ^ nimSum);
                // If that move leaves no row above 1, the rows are restored and the move follows
                // the parity of the non-empty rows.
                if (_rows.Where(n => n > 1).Count() == 0)
                {
                    _rows = rows;
                    int oneRows = _rows.Where(n => n > 0).Count();
                    if (oneRows % 2 == 1)
                    {
                        int row = _rows.Max();
                        ReduceTo(row, row > 1 ? 1 : 0);
                    }
                    else
                    {
                        ReduceTo(_rows.Max(), 0);
                    }
                }
            }
            else
            {
                // Takes one stone from the largest row.
                ReduceBy(_rows.Max(), 1);
            }
            EndTurn();
        }

        /// <summary>
        /// from is a stone count. The first row holding that count is changed.
        /// </summary>
        private void ReduceBy(int from, int delta)
        {
            int index = _rows.IndexOf(from);
            this.Take(index, delta);
        }

        private void ReduceTo(int from, int target)
        {
            int index = _rows.IndexOf(from);
            this.Take(index, from - target);
        }

        private int CalculateNimSum(IEnumerable<int> rows)
        {
            int sum = 0;
            foreach (int i in rows) sum ^= i;
            return sum;
        }
    }
}
