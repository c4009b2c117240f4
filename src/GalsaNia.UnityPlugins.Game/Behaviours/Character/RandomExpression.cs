/*
 * A 0-to-1 value that rises to its maximum, holds for Duration, then falls back and waits a random
 * time before rising again.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	using UnityEngine;
	using GalsaNia.UnityPlugins.Game.Util;
	using Random = UnityEngine.Random;

	public class RandomExpression : ContinuousFloat
	{
		public float Frequency = 0.1f;
		public float Duration = 0;
		private float _countdown = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="RandomExpression"/> class.
		/// </summary>
		public RandomExpression() : base(0, 1, 0, 1)
		{
		}

		public void Update(float deltaTime)
		{
			_countdown += deltaTime;
			if (_countdown > 0 && Frequency > 0)
			{
				Change(MaxValue, deltaTime);
				if (Value == MaxValue && _countdown > Duration)
					_countdown = -Frequency - Random.Range(0.25f, 1.5f) / Frequency;

			}
			else
				Change(MinValue, deltaTime);
		}
	}
}
