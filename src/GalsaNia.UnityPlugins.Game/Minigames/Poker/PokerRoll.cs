using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	internal class PokerRoll
	{
		private List<PokerDie> dies;

		/// <summary>
		/// Initializes a new instance of the <see cref="PokerRoll"/> class.
		/// </summary>
		public PokerRoll(int roll = 0)
		{
			// Always five dice. Faces 1 to 5 are plain and 6 is a joker.
			dies = new List<PokerDie>();
			for(int i = 0; i < 5; i++)
				dies.Add(new PokerDie(roll));
		}

		public void SetVisualization(PokerDieIdentifier[] identifiers)
		{
			foreach(var identifier in identifiers)
				dies[identifier.index].SetVisualization(identifier);
		}

		public int GetRollAt(int index)
		{
			return dies[index].Result;
		}

		public void Roll()
		{
			dies.ForEach(d => d.Roll());
		}

		public void Reroll(int index)
		{
			dies[index].Roll();
		}

		/// <summary>
		/// Rerolls the ai.
		/// </summary>
		public void RerollAi()
		{
			// A face is kept only if it shows at least twice, and ties keep the lower face.
			// Example: 2,2,5,5,6 keeps the 2s and the joker and rerolls the 5s. With no repeat,
			// keepNumber stays 0 and every non-joker die rerolls.
			int keepNumber = 0;
			int keepNum = 1;
			// Count the dies that are the same
			for(int i = 1; i <= 5; i++)
			{
				int num = GetNumDies(i, false);
				// Set Keepnumber to highest amount of the same dies
				if(num > keepNum)
				{
					keepNum = num;
					keepNumber = i;
				}
			}

			// Reroll everything that is not a joker and not the same as the keepNumber.
			foreach(var die in dies)
				if(die.Result != keepNumber && die.Result != 6)
					die.Roll();
		}

		public override string ToString()
		{
			string value = "";
			foreach(var die in dies)
			{
				value += die.ToString() + " ";
			}
			return value + "-> " + GetResult().ToString();
		}

		public PokerRollResult GetResult()
		{
			PokerRollResult result = PokerRollResult.None;

			if (HasPairs(2))
				result |= PokerRollResult.Pair;
			if (HasPairs(2, 2))
				result |= PokerRollResult.TwoPair;
			if (HasPairs(3))
				result |= PokerRollResult.ThreeOfAKind;
			if (HasStreet())
				result |= PokerRollResult.Street;
			if (HasPairs(2, 3))
				result |= PokerRollResult.FullHouse;
			if (HasPairs(4))
				result |= PokerRollResult.FourOfAKind;
			if (HasPairs(5))
				result |= PokerRollResult.FiveOfAKind;

			return result;
		}

		/// <summary>
		/// Checks if the roll has specific pairs
		/// </summary>
		/// <returns>true if win</returns> 
		private bool HasPairs(params int[] numbers)
		{
			// Each requested size must match a group of exactly that size among faces 1 to 5.
			// Otherwise one joker is spent and the size drops by one, and jokers are shared across
			// all groups. Example: 3,3,5,5,6 for (2,3) matches 2, then turns 3 into 2 with the
			// joker.
			int jokers = GetNumDies(6, false);

			List<int> available = new List<int>();
			for(int i = 1; i <= 5; i++)
			{
				int num = GetNumDies(i, false);
				if(num > 0)
					available.Add(num);
			}
			available.Sort();
			// Jokers only: they stand for any pattern
			if (available.Count == 0)
				return true;

			// Check all list entrys if they are big enough
			foreach (var l in numbers)
			{
				int max = l;
				int x;
				while((x = available.FirstOrDefault(p => p == max)) == 0)
				{
					if (jokers > 0)
					{
						jokers--;
						max--;
					}
					else
						return false;
				}
				available.Remove(x);
			}

			return true;
		}

		private bool HasStreet()
		{
			// Each face from 1 to 5 missing from the roll must be covered by a joker. Example:
			// 1,2,4,5,6 is a street.
			int missing = 0;
			for (int i = 1; i <= 5; i++)
				if (GetNumDies(i, false) == 0)
					missing++;

			return missing <= GetNumDies(6, false);
		}

		private int GetNumDies(int number, bool includeJoker = true)
		{
			int result = 0;
			foreach(var die in dies)
			{
				if(die.Result == number)
					result++;
				else if(includeJoker && die.Result == 6)
					result++;
			}

			return result;
		}

		internal void FakeRoll(params int[] roll)
		{
			for (int i = 0; i < roll.Length; i++)
			{
				dies[i].SetValue(roll[i]);
			}
		}
	}
}
