// Stand-in for UnityEngine.Random (Unity engine)
namespace UnityEngine
{
	public sealed class Random
	{
		static int s_Seed = System.Environment.TickCount;
		static System.Random s_Random = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			// The same seed yields System.Random's numbers here, not Unity's sequence.
			set { s_Seed = value; s_Random = new System.Random(value); }
		}

		public static float value { get { return (float)s_Random.NextDouble(); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (max > min)
				return min + s_Random.Next(max - min);
			if (max < min)
				return min - s_Random.Next(min - max);
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
