// Stands in for the Unity engine: Random, one shared generator, safe from several threads.
namespace UnityEngine
{
	public sealed class Random
	{
		private static readonly object gate = new object();
		private static System.Random rnd = new System.Random();

		private Random() { }

		/// <summary>A number in 0..1.</summary>
		public static float value
		{
			get
			{
				lock (gate) return (float)rnd.NextDouble();
			}
		}

		/// <summary>A number in min..max.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>Restarts the generator from a seed, so that a run can be repeated.</summary>
		public static void InitState(int seed)
		{
			lock (gate) rnd = new System.Random(seed);
		}
	}
}
