// Small deterministic random numbers (a linear congruential generator), apart from UnityEngine.Random
public static class SimpleRandom
{
	private static uint sm_seed = 12345;

	public static void SetSeed(uint seed)
	{
		sm_seed = seed;
	}

	// in [min, max)
	public static float GetNextRange(float min, float max)
	{
		sm_seed = sm_seed * 1664525u + 1013904223u;
		return min + (max - min) * ((sm_seed >> 8) / 16777216.0f);
	}
}
