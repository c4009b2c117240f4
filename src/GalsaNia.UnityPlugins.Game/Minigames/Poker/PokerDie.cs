/*
 * Holds one die's face value, rerolls it with Unity's random generator, and pushes each roll to an
 * optional attached visualization.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	class PokerDie
	{
        PokerDieIdentifier _visualization;
        
		public int Result { get; private set; }

		public PokerDie(int roll=0)
		{
			Result = roll;
		}

		public void Roll()
		{
			// With integer arguments, Random.Range leaves out the upper bound, which gives 1 to 6.
			Result = Random.Range(1, 7);
            if (_visualization != null) _visualization.SetValue(Result);
		}

		public override string ToString()
		{
			if (Result == 6 )
				return "*";
			return Result.ToString();
		}

        internal void SetVisualization(PokerDieIdentifier identifier)
        {
            _visualization = identifier;
        }

        /// <summary>
        /// Unlike Roll, this does not update the visualization.
        /// </summary>
        internal void SetValue(int value)
        {
            Result = value;
        }
    }
}
